/*
 * Drives the end-of-level result screen for both outcomes. ChallengeSuccess and ChallengeFail each
 * call OnEnter, refresh the coin, diamond and level texts and toggle the victory or failure
 * visuals and buttons. They also adjust GameController's free-try and fail counters; success
 * additionally looks up the level's diamond reward and advances currentLevelID. The main, normal
 * and triple buttons each exit this panel and the game panel, return to the main panel and reset
 * the challenge car's light, weather and weather sound. The reward variants add rewardDiamondNum
 * once or three times; PayForReward offers a paid five-times claim.
 */
using UnityEngine;
using TJ.DevKit;
using UnityEngine.SceneManagement;
using DG.Tweening;
using UnityEngine.Events;
using UnityEngine.UI;
using EventType = TJ.DevKit.EventType;

/// <summary>
/// 闯关后的结算面板
/// </summary>
public class ResultPanel : BasePanel
{
    #region 属性

    GameController gameController;

    /// <summary>
    /// Fetches GameController.Instance on first read and reuses the cached reference afterwards.
    /// </summary>
    public GameController GameContrl
    {
        get
        {
            if (gameController == null)
            {
                gameController = GameController.Instance;
            }

            return gameController;
        }
    }

    #endregion
    #region 字段
    [Header("控件")]
    /// <summary>
    /// 当前拥有金币
    /// </summary>
    public Text coinTxt;
    /// <summary>
    /// 当前拥有钻石
    /// </summary>
    public Text diamondTxt;
    /// <summary>
    /// 当前关卡
    /// </summary>
    public Text levelTxt;

    /// <summary>
    /// 返回主界面
    /// </summary>
    public Button mainBtn;
    /// <summary>
    /// 领取奖励
    /// </summary>
    public Button rewardBtn;
    /// <summary>
    /// 试看视频后，再次领取
    /// </summary>
    public Button tripleBtn;
    /// <summary>
    /// 挑战成功图片
    /// </summary>
    public Image victoryImg;
    /// <summary>
    /// 挑战失败图片
    /// </summary>
    public Image failImg;

    /// <summary>
    /// 挑战成功获得奖励钻石对象，挑战失败对象隐藏
    /// </summary>
    public GameObject rewardDiamondObj;
    /// <summary>
    /// 挑战成功获得奖励钻石数量
    /// </summary>
    public Text rewardDiamondTxt;
    /// <summary>
    /// 钻石奖励
    /// </summary>
    private int rewardDiamondNum;


    [Header("互推")]
    public Image hudongImg;
    public Button hudongBtn;
    public Button hudongCloseBtn;

    private int insertTimes;

    #endregion

    #region 事件

    private void Awake()
    {
        mainBtn.onClick.AddListener(MainBtnClick);
        rewardBtn.onClick.AddListener(RewardBtnClick);
        tripleBtn.onClick.AddListener(TripleBtnClick);
        
        // The cross-promotion image and both of its buttons are handed straight to MrAdManager,
        // which owns their behaviour.
        MrAdManager.Instance.hutuiImg = hudongImg;
        hudongBtn.onClick.AddListener(MrAdManager.Instance.ShowHuTui);
        hudongCloseBtn.onClick.AddListener(MrAdManager.Instance.CloseHuTui);
    }
    /// <summary>
    /// 关闭按钮点击
    /// </summary>
    void CloseBtnClick()
    {
        OnExit();
    }


    #endregion

    public override void OnEnter()
    {
        this.gameObject.SetActive(true);
        // In ChallengeSuccess this runs before currentLevelID is incremented, so it receives the
        // level just played.
        InsertAbtControl.Instance.CheckAndShow(GameData.Instance.currentLevelID);
        
        MrAdManager.Instance.ActiveHuTui();
    }

    public override void OnExit()
    {
        this.gameObject.SetActive(false);
        // Every way out of this panel also calls the map creater's OnExit.
        GameController.Instance.mapCreater.OnExit();
        
        
        MrAdManager.Instance.CloseHuTui();
        MrAdManager.Instance.CloseBanner();
    }
    /// <summary>
    /// 更新金币
    /// </summary>
    public override void UpdateCoin(double coin)
    {
        // The coin value comes from the caller and is cast to decimal for FormatNum, while
        // diamonds are always reread from GameData.
        coinTxt.text = MyExtension.FormatNum((decimal) coin, 2);
        diamondTxt.text = MyExtension.FormatNum(GameData.Instance.diamondsNum, 2);
    }

    /// <summary>
    /// 返回主界面按钮
    /// </summary>
    void MainBtnClick()
    {
        // Same return sequence as the reward buttons but grants nothing. It is reachable only
        // after a failure, because ChallengeSuccess hides mainBtn and ChallengeFail shows it.
        OnExit();
        UIManager.Instance.GetPanel(PanelType.GamePanel).OnExit();
        UIManager.Instance.GetPanel(PanelType.MainPanel).OnEnter();
        ((MainPanel) (UIManager.Instance.GetPanel(PanelType.MainPanel))).ShowMainPanel();
        SoundControl.Instance.PlaySoundUI("umenucl01", 1f);
        EndLessMapCreater.Instance.carChallenge.SetLightNoTweener(false);
        EndLessMapCreater.Instance.carChallenge.UpdateWeather(0, true);
        SoundControl.Instance.StopWeatherBG();
        
    }
    /// <summary>
    /// 普通领取按钮
    /// </summary>
    void RewardBtnClick()
    {
        OnExit();
        UIManager.Instance.GetPanel(PanelType.GamePanel).OnExit();
        UIManager.Instance.GetPanel(PanelType.MainPanel).OnEnter();
        ((MainPanel) (UIManager.Instance.GetPanel(PanelType.MainPanel))).ShowMainPanel();  
        SoundControl.Instance.PlaySoundUI("umenucl01", 1f);
        EndLessMapCreater.Instance.carChallenge.SetLightNoTweener(false);
        EndLessMapCreater.Instance.carChallenge.UpdateWeather(0, true);
        SoundControl.Instance.StopWeatherBG();
        
        // rewardDiamondNum is 0 after a failure or when the level has no roadData row.
        GameData.Instance.diamondsNum += rewardDiamondNum;
        // Data is saved here only when isGuide equals 1.
        if (GameController.Instance.isGuide == 1)
        {
            GameData.Instance.SaveData();
        }
        
        // The effect is always played with 100, whatever the actual reward.
        CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.diamond, 100, Vector3.zero, 0);
        MrAdManager.Event("dia_get", "fromcard", rewardDiamondNum.ToString());

        MrAdManager.Event("reward1","","");
    }
    /// <summary>
    /// 三倍领取按钮
    /// </summary>
    void TripleBtnClick()
    {
        // All the panel changes and the grant run inside the callback passed to ShowIncent. This
        // panel stays open unless that callback is invoked.
        MrAdManager.Instance.ShowIncent(() =>
        {
            OnExit();
            UIManager.Instance.GetPanel(PanelType.GamePanel).OnExit();
            UIManager.Instance.GetPanel(PanelType.MainPanel).OnEnter();
            ((MainPanel) (UIManager.Instance.GetPanel(PanelType.MainPanel))).ShowMainPanel();
            SoundControl.Instance.PlaySoundUI("umenucl01", 1f);
            EndLessMapCreater.Instance.carChallenge.SetLightNoTweener(false);
            EndLessMapCreater.Instance.carChallenge.UpdateWeather(0, true);
            SoundControl.Instance.StopWeatherBG();
            CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.diamond, 100, Vector3.zero, 0);
            // Example: a level reward of 20 adds 60 diamonds and logs "60".
            GameData.Instance.diamondsNum += rewardDiamondNum * 3;
            if (GameController.Instance.isGuide == 1)
            {
                GameData.Instance.SaveData();
            }
            MrAdManager.Event("dia_get", "fromcard", (rewardDiamondNum * 3).ToString());
            MrAdManager.Event("reward2","","");
        });
    }

    /// <summary>
    /// 挑战成功
    /// </summary>
    public void ChallengeSuccess()
    {
        OnEnter();
        UpdateCoinDiamond();
        rewardDiamondObj.SetActive(true);
        // Reset before the table lookup, so a level with no roadData row grants 0.
        rewardDiamondNum = 0;
        var roadData = Table<roadData>.Find(GameData.Instance.currentLevelID);
        if (roadData != null)
        {
            rewardDiamondNum = roadData.diamonds;
            rewardDiamondTxt.text = "x" + roadData.diamonds.ToString();
        }
        victoryImg.gameObject.SetActive(true);
        failImg.gameObject.SetActive(false);
        rewardBtn.gameObject.SetActive(true);
        // tripleBtn's visibility is decided by GameController.AdObjActive rather than being set to
        // true here.
        GameController.Instance.AdObjActive(tripleBtn.gameObject);
        //免费试车减1
        if (GameContrl.normalTryTimes > 0)
        {
            // Each finished level, won or lost, uses up one free try while any remain, and the
            // main panel's try-car display is refreshed.
            GameContrl.normalTryTimes--;
            ((MainPanel) (UIManager.Instance.GetPanel(PanelType.MainPanel))).UpdateTryCarState();
        }

        if (GameContrl.normalFailTimes > 0)
        {
            // A win clears the count of fails made without free tries.
            GameContrl.normalFailTimes = 0;
        }

        // After a win, only the reward buttons lead back to the main panel.
        mainBtn.gameObject.SetActive(false);
        MrAdManager.LevelFinish("level" + GameData.Instance.currentLevelID.ToString());
        // The level stops advancing at 3000. Example: 2999 becomes 3000, and 3000 stays 3000.
        if (GameData.Instance.currentLevelID < 3000)
        {
            GameData.Instance.currentLevelID++;
        }
        MrAdManager.Instance.EnableCommentPanel();
    }

    public void ChallengeFail()
    {
        SoundControl.Instance.PlaySound("Lose01", 1f);
        OnEnter();
        UpdateCoinDiamond();
        rewardDiamondObj.SetActive(false);
        rewardDiamondNum = 0;
        victoryImg.gameObject.SetActive(false);
        failImg.gameObject.SetActive(true);
        rewardBtn.gameObject.SetActive(false);
        tripleBtn.gameObject.SetActive(false);
        mainBtn.gameObject.SetActive(true);
        
        // Fails are counted only when no free try is left, and the check runs before the decrement
        // below. Example: with normalTryTimes 1 this fail is not counted and the count becomes 0;
        // the next fail is counted.
        if (GameContrl.normalTryTimes == 0)
        {
            GameContrl.normalFailTimes++;
        }

        if (GameContrl.normalTryTimes > 0)
        {
            GameContrl.normalTryTimes--;
            ((MainPanel) (UIManager.Instance.GetPanel(PanelType.MainPanel))).UpdateTryCarState();
        }

        // Dispatched after both counters are updated, so listeners see the new values.
        GameController.EventDispatcher.DispatchEvent("event_triggertrycar");
        MrAdManager.LevelFail("level" + GameData.Instance.currentLevelID.ToString());
    }

    /// <summary>
    /// 更新当前拥有金币和钻石
    /// </summary>
    void UpdateCoinDiamond()
    {
        coinTxt.text = MyExtension.FormatNum((decimal) GameData.Instance.coinNum, 2); 
        diamondTxt.text = MyExtension.FormatNum(GameData.Instance.diamondsNum, 2);
        levelTxt.text = GameData.Instance.currentLevelID.ToString();
    }
    public void PayForReward()
    {
        TJIap.Param iap = new TJIap.Param
        {
            product =
            {
                price = 1,
                name = "五倍领取",
                description = "五倍领取"
            }
        };
        // As the product name says, this grants five times the reward.
        iap.cbi.Add(EventType.发放奖励, () =>
        {
            CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.diamond, 100, Vector3.zero, 0);
            // This path neither calls SaveData nor leaves the game panel; OnExit only hides this
            // panel, exits the map and closes the ad views.
            GameData.Instance.diamondsNum += rewardDiamondNum * 5;
            OnExit();
            MrAdManager.Event("pay_five1","success","购买成功");
        });

        // A purchase that grants nothing is only logged; the panel stays open.
        iap.cbi.Add(EventType.不发奖励, () =>
        {
            MrAdManager.Event("pay_five1","fail","购买失败");
        });
        TJIap.Purchase(iap);
        // Called right after starting the purchase, not from any purchase callback.
        MrAdManager.Instance.DelayWakeUp();
    }

}
