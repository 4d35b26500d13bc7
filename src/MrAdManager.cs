/*
 * Wraps the ad and analytics SDK for the rest of the game. The static Event helper builds
 * analytics parameters, and the level helpers forward to it. ShowIncent connects the reward and
 * close callbacks and can skip the video entirely. Interstitials respect the ad switch and the
 * ad-free flag. OnApplicationPause shows one on resume unless DelayWakeUp's 10-second window is
 * active.
 */
using System;
using EventType = TJ.DevKit.EventType;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 游戏自己的广告和统计入口，走厂商 SDK（TJAds、TJGsa、TJCfg）
/// </summary>
public class MrAdManager : MonoBehaviour
{
    private static MrAdManager _instance;

    public static MrAdManager Instance
    {
        get
        {
            if (_instance == null)
            {
                // Never creates the component. It must already exist on the "Scripts" object.
                _instance = GameObject.Find("Scripts").GetComponent<MrAdManager>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// 互推图（结算面板打开时设置成自己的那张）
    /// </summary>
    public Image hutuiImg;

    /// <summary>
    /// 好评引导面板
    /// </summary>
    public GameObject commentPanel;

    /// <summary>
    /// 支付后回到游戏时不弹唤醒插屏
    /// </summary>
    private bool delayWakeUp;

    #region 统计

    /// <summary>
    /// 统计事件，a、b 非空时作为参数 "1"、"2" 带上
    /// </summary>
    public static void Event(string id, string a = "", string b = "")
    {
        TJGsa.Param param = new TJGsa.Param();
        param.id = id;
        // Empty or default arguments are left out. For example, Event("level_start", "3") sends
        // only "1"="3".
        if (!string.IsNullOrEmpty(a))
        {
            param.dic.Add("1", a);
        }
        if (!string.IsNullOrEmpty(b))
        {
            param.dic.Add("2", b);
        }
        TJGsa.Event(param);
    }

    public static void LevelStart(string level)
    {
        Event("level_start", level);
    }

    public static void LevelFinish(string level)
    {
        Event("level_finish", level);
    }

    public static void LevelFail(string level)
    {
        Event("level_fail", level);
    }

    #endregion

    #region 广告

    public void ShowBanner()
    {
        if (TJCfg.adOpen)
        {
            TJAds.ShowBanner();
        }
    }

    public void CloseBanner()
    {
        TJAds.CloseBanner();
    }

    /// <summary>
    /// 激励视频：看完调用 onReward，关闭时调用 onClose。
    /// checkPercent 为 true 时按 InsertAbtControl 的 IncentPercent 抽签，没抽中就不放广告直接给奖励。
    /// </summary>
    public void ShowIncent(Action onReward, Action onClose = null, bool checkPercent = false)
    {
        // When the draw fails, the reward and then the close callback run at once, before this
        // method returns.
        if (checkPercent && !InsertAbtControl.Instance.CheckPlayIncent())
        {
            onReward();
            if (onClose != null)
            {
                onClose();
            }
            return;
        }
        TJAds.Param param = new TJAds.Param();
        // onClose is registered only when a caller supplies it.
        param.cbi.Add(EventType.发放奖励, onReward);
        if (onClose != null)
        {
            param.cbi.Add(EventType.关闭, onClose);
        }
        TJAds.ShowIncent(param);
    }

    /// <summary>
    /// 插屏
    /// </summary>
    public void ShowInsert()
    {
        if (TJCfg.adOpen && !TJAds.freeAd)
        {
            TJAds.ShowNormal(new TJAds.Param());
        }
    }

    /// <summary>
    /// 拉起支付后调用：接下来 10 秒内回到游戏不弹唤醒插屏
    /// </summary>
    public void DelayWakeUp()
    {
        // Each call sets the flag and starts a 10-second timer whose callback clears it.
        delayWakeUp = true;
        TimerManager.AddDelayTimer("DelayWakeUp", 10, args =>
        {
            delayWakeUp = false;
        });
    }

    /// <summary>
    /// 从后台回来时弹唤醒插屏
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        // pause is false on resume.
        if (!pause && !delayWakeUp)
        {
            ShowInsert();
        }
    }

    #endregion

    #region 互推

    /// <summary>
    /// 有广告时显示互推图
    /// </summary>
    public void ActiveHuTui()
    {
        // The image is visible only when ads are enabled, and the show event is logged only in
        // that case.
        hutuiImg.gameObject.SetActive(TJCfg.adOpen);
        if (TJCfg.adOpen)
        {
            Event("hutui_show");
        }
    }

    /// <summary>
    /// 点击互推
    /// </summary>
    public void ShowHuTui()
    {
        Event("hutui_click");
        CloseHuTui();
    }

    public void CloseHuTui()
    {
        hutuiImg.gameObject.SetActive(false);
    }

    #endregion

    /// <summary>
    /// 赢第 3 关时弹一次好评引导，之后不再弹（"CommentShown"）
    /// </summary>
    public void EnableCommentPanel()
    {
        // The counter goes up on every call. The third call reaches 3, shows the panel and sets
        // CommentShown, and no later call shows it again.
        int winTimes = PlayerPrefs.GetInt("CommentWinTimes", 0) + 1;
        PlayerPrefs.SetInt("CommentWinTimes", winTimes);
        if (winTimes >= 3 && PlayerPrefs.GetInt("CommentShown", 0) == 0)
        {
            PlayerPrefs.SetInt("CommentShown", 1);
            commentPanel.SetActive(true);
            Event("comment_show");
        }
    }
}
