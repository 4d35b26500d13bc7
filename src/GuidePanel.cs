/*
 * Runs the level 1 tutorial, where holding the screen moves right and releasing moves left, as the
 * tip texts say. ChangeGuideToLeft and ChangeGuideToRight set the expected input; from the second
 * attempt on, the wrong press or release freezes time with Time.timeScale = 0 and a pulsing tip,
 * and the matching input resumes it. PlayBtnClick, GamePlayBtnClick and GameFail move the panel
 * between intro animation, play and retry, while GuideCount counts attempts.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class GuidePanel : MonoBehaviour
{
    public enum GuideState
    {
        Left,
        Right,
    }

    public CanvasGroup Cg;
    public Image img;
    public Animation anim;
    public Button playBtn;
    public GameObject[] anim1Objs;
    public GameObject[] anim2Objs;
    public GameObject[] guideTriggers;
    public GameObject guideImageLeft;
    public GameObject guideImageRight;
    public Text gameTipTxt;
    private bool isGameStart = false;
    private bool isMouseDown = false;
    /// <summary>
    /// Incremented after StartGuide in GamePlayBtnClick: during the first play it is 1, so nothing
    /// freezes; from the second play it is 2 or more and the freeze hints apply. StartGuide sees
    /// the value before the increment, so its left image first shows on the third play.
    /// </summary>
    public int GuideCount = 0;
    public GuideState guideState;

    private void Start()
    {
    }

    /// <summary>
    /// Input is handled only on level 1 and after StartGuide has set isGameStart; the 0.1 and 0.9
    /// thresholds read timeScale as frozen or running.
    /// </summary>
    private void Update()
    {
        if (GameData.Instance.currentLevelID == 1)
        {
            if (Input.GetMouseButtonDown(0) && isGameStart)
            {
                isMouseDown = true;
                if (Time.timeScale < 0.1f && guideState == GuideState.Right)
                {
                    Time.timeScale = 1;
                    gameTipTxt.transform.DOKill();
                    guideImageLeft.SetActive(false);
                    guideImageRight.SetActive(false);
                }
                if (guideState == GuideState.Left && Time.timeScale > 0.9f && GuideCount > 1)
                {
                    guideImageLeft.SetActive(true);
                    guideImageRight.SetActive(false);
                    Time.timeScale = 0f;
                    gameTipTxt.transform.DOKill();
                    gameTipTxt.transform.localScale = Vector3.one;
                    // SetUpdate(true) runs the pulse on unscaled time, so it keeps animating while
                    // timeScale is 0.
                    gameTipTxt.transform.DOScale(Vector3.one * 1.2f, 0.5f).SetLoops(-1).SetUpdate(true);
                }
            }

            if (Input.GetMouseButtonUp(0) && isGameStart)
            {
                isMouseDown = false;
                if (Time.timeScale < 0.1f && guideState == GuideState.Left)
                {
                    Time.timeScale = 1;
                    gameTipTxt.transform.DOKill();
                    guideImageLeft.SetActive(false);
                    guideImageRight.SetActive(false);
                }
                if (guideState == GuideState.Right && Time.timeScale > 0.9f && GuideCount > 1)
                {
                    guideImageLeft.SetActive(false);
                    guideImageRight.SetActive(true);
                    Time.timeScale = 0f;
                    gameTipTxt.transform.DOKill();
                    gameTipTxt.transform.localScale = Vector3.one;
                    gameTipTxt.transform.DOScale(Vector3.one * 1.2f, 0.5f).SetLoops(-1).SetUpdate(true);
                }
            }
        }
    }

    public void FirstGuideAnim()
    {
        gameObject.SetActive(true);
        Cg.alpha = 1;
        Cg.blocksRaycasts = true;
        anim.Play("GuideAnim1");
    }

    public void PlayBtnClick()
    {
        isGameStart = false;
        isMouseDown = false;
        // Starts the map and hides the start button for 2.5 seconds while GuideAnim2 plays.
        GameController.Instance.mapCreater.StartGame();
        ((MainPanel)UIManager.Instance.GetPanel(PanelType.MainPanel)).HideMainPanel();
        SoundControl.Instance.StopBG();
        anim2Objs[3].SetActive(false);
        anim.Play("GuideAnim2");
        StartCoroutine(ActiveStartBtn());
    }

    /// <summary>
    /// WaitForSeconds uses scaled time, so this delay only counts down while timeScale is above 0.
    /// </summary>
    IEnumerator ActiveStartBtn()
    {
        yield return new WaitForSeconds(2.5f);
        anim2Objs[3].SetActive(true);
    }

    /// <summary>
    /// Clears the intro objects, enters the game panel, starts the map, arms the guide and enables
    /// the direction triggers; StartGuide runs before the GuideCount increment.
    /// </summary>
    public void GamePlayBtnClick()
    {
        anim.Stop("GuideAnim2");
        for (int i = 0; i < anim1Objs.Length; i++)
        {
            anim1Objs[i].SetActive(false);
        }
        for (int i = 0; i < anim2Objs.Length; i++)
        {
            anim2Objs[i].SetActive(false);
        }
        gameTipTxt.text = "";
        gameTipTxt.gameObject.SetActive(true);
        img.enabled = false;
        UIManager.Instance.GetPanel(PanelType.GamePanel).OnEnter();
        GameController.Instance.mapCreater.StartGame();
        StartGuide();
        for (int i = 0; i < guideTriggers.Length; i++)
        {
            guideTriggers[i].gameObject.SetActive(true);
        }
        GuideCount++;
    }

    /// <summary>
    /// Undoes GamePlayBtnClick: disables triggers and input, reopens the panel with GuideAnim2 and
    /// the delayed start button, leaves the game panel, and reports the failure through
    /// MrAdManager.LevelFail with the level name.
    /// </summary>
    public void GameFail()
    {
        for (int i = 0; i < guideTriggers.Length; i++)
        {
            guideTriggers[i].gameObject.SetActive(false);
        }
        isGameStart = false;
        isMouseDown = false;
        gameObject.SetActive(true);
        for (int i = 0; i < anim1Objs.Length; i++)
        {
            anim1Objs[i].SetActive(false);
        }
        for (int i = 0; i < anim2Objs.Length; i++)
        {
            anim2Objs[i].SetActive(false);
        }
        gameTipTxt.text = "";
        UIManager.Instance.GetPanel(PanelType.GamePanel).OnExit();
        Cg.alpha = 1;
        Cg.blocksRaycasts = true;
        img.enabled = true;
        anim.Play("GuideAnim2");
        StartCoroutine(ActiveStartBtn());
        MrAdManager.LevelFail("level" + GameData.Instance.currentLevelID.ToString());
        guideImageLeft.SetActive(false);
        guideImageRight.SetActive(false);
    }

    public void GameSuccess()
    {
        gameTipTxt.gameObject.SetActive(false);
    }

    public void StartGuide()
    {
        guideState = GuideState.Left;
        gameTipTxt.transform.DOKill();
        gameTipTxt.transform.localScale = Vector3.one;
        gameTipTxt.text = "放开手指向左走";
        isGameStart = true;
        if (GuideCount > 1)
        { 
            guideImageLeft.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Sets the expected input to a release; past the first attempt it also freezes time and shows
    /// the left image, which Update clears on the next release.
    /// </summary>
    public void ChangeGuideToLeft()
    {
        guideState = GuideState.Left;
        gameTipTxt.transform.DOKill();
        gameTipTxt.transform.localScale = Vector3.one;
        gameTipTxt.text = "放开手指向左走";
        if (GuideCount > 1)
        {
            Time.timeScale = 0;
            guideImageLeft.SetActive(true);
            guideImageRight.SetActive(false);
        }
    }

    /// <summary>
    /// Mirror of ChangeGuideToLeft: expects a press, which Update uses to unfreeze.
    /// </summary>
    public void ChangeGuideToRight()
    {
        guideState = GuideState.Right;
        gameTipTxt.transform.DOKill();
        gameTipTxt.transform.localScale = Vector3.one;
        gameTipTxt.text = "按住屏幕向右走";
        if (GuideCount > 1)
        {
            Time.timeScale = 0;
            guideImageLeft.SetActive(false);
            guideImageRight.SetActive(true);
        }
    }
}
