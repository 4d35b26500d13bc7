/*
 * Settings panel with sound and music toggles and two web-page links. OnEnter syncs both toggle
 * knobs to GameData's flags, then plays an unscaled fade-and-scale intro and shows the banner.
 * OnExit reverses the animation under a Closing guard and closes the banner. Per ChangeMusic, a
 * MusicOpen value of 0 means music plays. yhxy and yszc open fixed pages through a static Android
 * Java helper.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;

/// <summary>
/// 设置面板
/// </summary>
public class SettingPanel : BasePanel
{
    #region 字段

    public Button closeBtn;
    public Button changeSound;
    public Button changeMusic;
    public GameObject soundOpen;
    public GameObject musicOpen;
    private RectTransform soundOpenTrans;
    private RectTransform musicOpenTrans;

    #endregion

    #region 事件

    private void Awake()
    {
        // The knob transforms are cached once so the sync methods can tween their x position.
        soundOpenTrans = soundOpen.GetComponent<RectTransform>();
        musicOpenTrans = musicOpen.GetComponent<RectTransform>();
        closeBtn.onClick.AddListener(CloseBtnClick);
        changeSound.onClick.AddListener(ChangeSound);
        changeMusic.onClick.AddListener(ChangeMusic);
    }

    void CloseBtnClick()
    {
        SoundControl.Instance.PlaySoundUI("umenucl01", 1f);
        OnExit();
    }

    #endregion

    public override void OnEnter()
    {
        
        this.gameObject.SetActive(true);
        SyncSoundBtnState();
        SyncMusicBtnState();

        panelRoot.localScale = Vector3.zero;
        CG = gameObject.GetOrAddComponent<CanvasGroup>();
        CG.DOKill();
        CG.alpha = 0;

        CG.DOFade(1, .2f).SetEase(Ease.Linear).SetUpdate(true);
        panelRoot.DOScale(Vector3.one, .2f).SetEase(Ease.OutBack).SetUpdate(true);

        Closing = false;
        MrAdManager.Instance.ShowBanner();
    }

    /// <summary>
    /// 音效按钮状态同步
    /// </summary>
    public void SyncSoundBtnState()
    {
        if (GameData.SoundOpen == 0)
        {
            // Flag 0 slides the knob to x 50; any other value slides it to -50.
            soundOpenTrans.DOAnchorPosX(50, 0.2f).SetEase(Ease.OutBack).SetUpdate(true);
        }
        else
        {
            soundOpenTrans.DOAnchorPosX(-50, 0.2f).SetEase(Ease.OutBack).SetUpdate(true);
        }
    }

    /// <summary>
    /// 更改音效
    /// </summary>
    public void ChangeSound()
    {
        // 1 - x flips 0 to 1 and 1 to 0.
        GameData.SoundOpen = 1 - GameData.SoundOpen;
        SyncSoundBtnState();
        SoundControl.Instance.PlaySoundUI("umenucl01", 1f);
    }

    /// <summary>
    /// 音乐按钮状态同步
    /// </summary>
    public void SyncMusicBtnState()
    {
        if (GameData.MusicOpen == 0)
        {
            musicOpenTrans.DOAnchorPosX(50, 0.2f).SetEase(Ease.OutBack).SetUpdate(true);
        }
        else
        {
            musicOpenTrans.DOAnchorPosX(-50, 0.2f).SetEase(Ease.OutBack).SetUpdate(true);
        }
    }

    /// <summary>
    /// 更改音乐
    /// </summary>
    public void ChangeMusic()
    {
        GameData.MusicOpen = 1 - GameData.MusicOpen;
        SyncMusicBtnState();
        SoundControl.Instance.PlaySoundUI("umenucl01", 1f);
        // After the flip, 0 starts the "bensound-dance" background track and any other value stops
        // background sound.
        if (GameData.MusicOpen == 0)
        {
            SoundControl.Instance.PlaySoundBG("bensound-dance", 1f);
        }
        else
        {
            SoundControl.Instance.StopBG();
        }
    }
    bool Closing;
    CanvasGroup CG;
    public Transform panelRoot;
    public override void OnExit()
    {
        // Closing ignores repeated calls while the close animation runs; the completion callback
        // clears it.
        if (Closing)
            return;

        Closing = true;
        CG.DOKill();

        CG.DOFade(0, .2f).SetEase(Ease.InBack).SetUpdate(true);
        panelRoot.DOScale(Vector3.zero, .2f).SetEase(Ease.InBack).SetUpdate(true).OnComplete(() =>
        {
            gameObject.SetActive(false);
            Closing = false;
            // Once the panel is hidden, the timer named "UpSpeedPanelShowTime" is also destroyed.
            TimerManager.Destroy("UpSpeedPanelShowTime");
        });

        MrAdManager.Instance.CloseBanner();
    }

    public void yhxy()
    {
        // The using block disposes the Java class handle after the static LoadUrl call with a
        // fixed address.
        using (AndroidJavaClass jc = new AndroidJavaClass("tj.tools.unity.AppHelper"))
        {
            jc.CallStatic("LoadUrl","http://www.gamestudio.example/News/Detail/ca8b90f9-d3af-11e9-92fa-5254002b9ae7.html");
        }
    }

    public void yszc()
    {
        using (AndroidJavaClass jc = new AndroidJavaClass("tj.tools.unity.AppHelper"))
        {
            jc.CallStatic("LoadUrl","http://www.gamestudio.example/News/Detail/4dcf9c3d-cacc-11e8-92fa-5254002b9ae7.html");
        }
    }
}
