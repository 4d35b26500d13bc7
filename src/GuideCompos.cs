/*
 * Shows a merge hint for players at user level 30 or below while the guide flag is 1: after 5
 * seconds without a mouse release it loops a hand between two matching slots, shows the quick-buy
 * prompt if a slot is free, or else loops the hand from the lowest car to the trash. Any
 * left-button release hides the hint and restarts the 5-second wait.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class GuideCompos : MonoBehaviour
{
    public Transform composHand;
    public GameObject quickBuy;
    private bool isPlaying = false;
    private float timer;
    private List<Slot> composList;
    private Tweener handTweener;
    private Sequence sequence;

    private void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (GameData.Instance.currentUserLevel <= 30 && !isPlaying)
        { 
            // Returning here also skips the release check below, but only while no hint is
            // playing.
            if (GameController.Instance.isGuide != 1) return;
            timer += Time.deltaTime;
            if (timer >= 5f)
            {
                timer = 0;
                CheckSameSlot();
            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            timer = 0;
            if (sequence != null) sequence.Kill();
            isPlaying = false;
            composHand.gameObject.SetActive(false);
            quickBuy.SetActive(false);
        }
    }

    private void CheckSameSlot()
    {
        composList = SlotPanel.Instance.FindSameSlot();
        if (composList.Count > 1)
        {
            PlayComposAnim(composList[0].transform.position, composList[1].transform.position);
        }
        else
        {
            if (SlotPanel.Instance.IsHaveEmptySlot())
            {
                PlayQuickAnim();
            }
            else
            {
                PlayDestroyCarAnim();
            }
        }
    }

    private void PlayComposAnim(Vector3 startPos, Vector3 endPos)
    {
        isPlaying = true;
        if (!composHand.gameObject.activeInHierarchy)
        {
            composHand.gameObject.SetActive(true);
        }
        composHand.position = startPos;
        sequence = DOTween.Sequence();
        sequence.Append(composHand.DOMove(endPos, 1f).SetEase(Ease.InOutQuart));
        sequence.AppendInterval(0.5f);
        // Loops forever: a 1-second move plus a 0.5-second pause, so the hand restarts every 1.5
        // seconds until a release kills the sequence.
        sequence.SetLoops(-1);
        quickBuy.SetActive(false);
    }

    private void PlayQuickAnim()
    {
        if (sequence != null) sequence.Kill();
        isPlaying = true;
        composHand.gameObject.SetActive(false);
        quickBuy.SetActive(true);
    }

    private void PlayDestroyCarAnim()
    {
        PlayComposAnim(SlotPanel.Instance.FindMinCarSlot().transform.position, SlotPanel.Instance.trashObj.transform.position);
    }
}
