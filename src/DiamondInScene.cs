/*
 * Plays a pickup effect and then removes the object. It turns off the BoxCollider and RotateSelf,
 * spins, rises 2 units and swells to 6x in 0.2 s, then shrinks to zero in 0.1 s and is destroyed.
 */
using DG.Tweening;
using UnityEngine;

public class DiamondInScene : MonoBehaviour
{
    public void Eat()
    {
        GetComponent<BoxCollider>().enabled = false;
        GetComponent<RotateSelf>().enabled = false;
        transform.DORotate(transform.eulerAngles + new Vector3(0, 360, 0), 0.2f, RotateMode.FastBeyond360);
        transform.DOMove(transform.position + new Vector3(0, 2f, 0), 0.2f);
        transform.DOScale(Vector3.one * 6, 0.2f).OnComplete(() =>
        {
            transform.DOScale(Vector3.zero, 0.1f).OnComplete(() =>
            {
                Destroy(gameObject);
            });
        }).SetEase(Ease.OutBack);
    }
}
