/*
 * Shows the end-of-race result of multiplayer mode and leads back to the main menu.
 * ChallengeSuccess or ChallengeFail closes the game panel and runs OnEnter. It then sets the
 * diamond reward and which buttons show, and updates PlayerPrefs streak counters. The reward is
 * granted only on leaving: 1× through the reward button, 3× through the rewarded ad and 5× through
 * the paid option. Each of these paths runs the same return to the main panel with the light and
 * weather reset.
 */
using System.Collections;
using System.Collections.Generic;
using TJ;
using TJ.DevKit;
using UnityEngine;
using UnityEngine.UI;
using EventType = TJ.DevKit.EventType;

public class MultiResultPanel : BasePanel
{
    public GameObject pay, diamonds;
    private GameController gameController;
    public Text resultTxt;

    public Button mainBtn;
    public Button rewardBtn;
    public Button doubleBtn;

    public Text victoryTxt;
    public Text failTxt;

    public GameObject rewardDiamondObj;
    public Text rewardDiamondTxt;
    /// <summary>
    /// Set to 5, 3, 1 or 0 by ChallengeSuccess and to 0 by ChallengeFail; read later by whichever
    /// exit path grants it.
    /// </summary>
    private int rewardDiamondNum;

    public Image hudongImg;
    public Button hudongBtn,hudongCloseBtn;
    private int insertTimes;
    public RankItem[] rankItems;

    /// <summary>
    /// Looks up GameController.Instance on first use and caches it; a destroyed controller compares
    /// equal to null under Unity's overload, so it is looked up again.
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

    private void Awake()
    {
        mainBtn.onClick.AddListener(MainBtnClick);
        rewardBtn.onClick.AddListener(RewardBtnClick);
        doubleBtn.onClick.AddListener(DoubleBtnClick);
        // Hands hudongImg to the ad manager as its hutuiImg before the buttons that show and close
        // it are wired.
        MrAdManager.Instance.hutuiImg = hudongImg;
        hudongBtn.onClick.AddListener(MrAdManager.Instance.ShowHuTui);
        hudongCloseBtn.onClick.AddListener(MrAdManager.Instance.CloseHuTui);
    }

    private void Start()
    {
        // The pay option and the plain diamond display are always shown as opposites, decided by
        // whether VIP is open.
        pay.SetActive(HuaWeiVipController.ins.IsOpenVIP);
        diamonds.SetActive(!pay.activeSelf);
    }

    private void CloseBtnClick()
    {
        OnExit();
    }

    public override void OnEnter()
    {
        gameObject.SetActive(true);
        // Every rank row starts hidden; DisplayRank or DisplayAIRank reveals rows afterwards.
        for (int i = 0; i < rankItems.Length; i++)
        {
            rankItems[i].gameObject.SetActive(false);
        }

        // ChallengeSuccess calls OnEnter before it increments currentLevelID, so this check sees
        // the level just played.
        InsertAbtControl.Instance.CheckAndShow(GameData.Instance.currentLevelID);

        MrAdManager.Instance.ActiveHuTui();
    }

    public override void OnExit()
    {
        gameObject.SetActive(false);

        GameController.Instance.mapCreater.OnExit();
        MrAdManager.Instance.CloseHuTui();
        MrAdManager.Instance.CloseBanner();
    }

    /// <summary>
    /// Returns to the main menu with no reward; after a loss it is the only one of the three
    /// buttons left visible.
    /// </summary>
    private void MainBtnClick()
    {
        // 退出当前窗口
        OnExit();

        // 退出游戏界面
        UIManager.Instance.GetPanel(PanelType.GamePanel).OnExit();

        // 进入主界面
        UIManager.Instance.GetPanel(PanelType.MainPanel).OnEnter();
        ((MainPanel)UIManager.Instance.GetPanel(PanelType.MainPanel)).ShowMainPanel();

        SoundControl.Instance.PlaySoundUI("umenucl01");
        EndLessMapCreater.Instance.carChallenge.SetLightNoTweener(false);
        EndLessMapCreater.Instance.carChallenge.UpdateWeather(0,true);
        SoundControl.Instance.StopWeatherBG();
    }

    private void RewardBtnClick()
    {
        // 退出当前窗口
        OnExit();

        // 退出游戏界面
        UIManager.Instance.GetPanel(PanelType.GamePanel).OnExit();

        // 进入主界面
        UIManager.Instance.GetPanel(PanelType.MainPanel).OnEnter();
        ((MainPanel)UIManager.Instance.GetPanel(PanelType.MainPanel)).ShowMainPanel();

        SoundControl.Instance.PlaySoundUI("umenucl01");
        EndLessMapCreater.Instance.carChallenge.SetLightNoTweener(false);
        EndLessMapCreater.Instance.carChallenge.UpdateWeather(0, true);
        SoundControl.Instance.StopWeatherBG();

        // A rank beyond 3 leaves the reward at 0, so neither diamonds nor the effect are given.
        if(rewardDiamondNum > 0)
        {
            GameData.Instance.diamondsNum += rewardDiamondNum;
            CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.diamond, 100, Vector3.zero, 0);
        }

        // Data is saved here only when isGuide is 1.
        if (GameController.Instance.isGuide == 1)
        {
            GameData.Instance.SaveData();
        }
    }

    private void DoubleBtnClick()
    {
        // Everything, leaving the panel included, runs inside the rewarded-ad callback, so the
        // panel stays open unless that callback is invoked.
        MrAdManager.Instance.ShowIncent(() =>
        {
            // 退出当前窗口
            OnExit();

            // 退出游戏界面
            UIManager.Instance.GetPanel(PanelType.GamePanel).OnExit();

            // 进入主界面
            UIManager.Instance.GetPanel(PanelType.MainPanel).OnEnter();
            ((MainPanel)UIManager.Instance.GetPanel(PanelType.MainPanel)).ShowMainPanel();

            SoundControl.Instance.PlaySoundUI("umenucl01");
            EndLessMapCreater.Instance.carChallenge.SetLightNoTweener(false);
            EndLessMapCreater.Instance.carChallenge.UpdateWeather(0, true);
            SoundControl.Instance.StopWeatherBG();

            if (rewardDiamondNum > 0)
            {
                // The reward is tripled, not doubled: rank 1 gives 5 × 3 = 15.
                GameData.Instance.diamondsNum += rewardDiamondNum * 3;
                CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.diamond, 100, Vector3.zero, 0);
            }

            if (GameController.Instance.isGuide == 1)
            {
                GameData.Instance.SaveData();
            }
        });
    }

    /// <summary>
    /// rankResult is the player's 1-based finishing position.
    /// </summary>
    public void ChallengeSuccess(int rankResult)
    {
        // 胜利时候关卡统计事件 -- 后台里成功率（主要）
        MrAdManager.LevelFinish("level" + GameData.Instance.currentLevelID.ToString());

        // SuccessCount and FailCount are paired streaks: a success extends one and zeroes the
        // other, and ChallengeFail does the reverse.
        int successCount = PlayerPrefs.GetInt("SuccessCount", 0);
        successCount++;
        PlayerPrefs.SetInt("SuccessCount", successCount);
        PlayerPrefs.SetInt("FailCount", 0);

        UIManager.Instance.GetPanel(PanelType.GamePanel).OnExit();
        OnEnter();

        resultTxt.enabled = true;
		resultTxt.text = "第 " + rankResult.ToString() + " 名";

        if (!HuaWeiVipController.ins.IsOpenVIP)
        {
            rewardDiamondObj.SetActive(true);
        }

        // Rank 1 earns 5, rank 2 earns 3 and rank 3 earns 1; any other rank earns 0, which later
        // hides the ad button.
        switch (rankResult)
        {
            case 1:
                rewardDiamondNum = 5;
                break;
            case 2:
                rewardDiamondNum = 3;
                break;
            case 3:
                rewardDiamondNum = 1;
                break;
            default:
                rewardDiamondNum = 0;
                break;
        }
        Debug.Log("排名：" + rankResult);

        // 记录多人模式难度系统相关数据
        if (rankResult <= 2) // 玩家成功
        {
            if (GameData.Instance.multLevelFinishTimes < 0)
            {
                GameData.Instance.multLevelFinishTimes = 0;
                GameData.Instance.multLevelDifficulty = 3;
            }

            GameData.Instance.multLevelFinishTimes++;
        }
        else
        {
            if (GameData.Instance.multLevelFinishTimes > 0)
            {
                GameData.Instance.multLevelFinishTimes = 0;
                GameData.Instance.multLevelDifficulty = 3;
            }

            GameData.Instance.multLevelFinishTimes--;
        }

        rewardDiamondTxt.text = "x" + rewardDiamondNum.ToString();

        victoryTxt.gameObject.SetActive(true);
        failTxt.gameObject.SetActive(false);

        rewardBtn.gameObject.SetActive(true);
        if (rewardDiamondNum > 0)
        {
            GameController.Instance.AdObjActive(doubleBtn.gameObject);
        }
        else
        {
            doubleBtn.gameObject.SetActive(false);
        }

        // Started by name, so renaming DisplayRank breaks this call without any compile error.
        StartCoroutine("DisplayRank", rankResult);
        GameContrl.isDiaplayResult = true;

        // Hiding the main button leaves the reward, ad and pay options as the ways out after a
        // win.
        mainBtn.gameObject.SetActive(false);

        // The level ID stops at 3000: 2999 becomes 3000, and 3000 stays.
        if (GameData.Instance.currentLevelID < 3000)
            GameData.Instance.currentLevelID++;
        MrAdManager.Instance.EnableCommentPanel();
        // Ranks 1 and 2 report 1 and all others 0, following the streak split above rather than
        // the reward split.
        MrAdManager.Event("multi_end", rankResult > 2 ? 0.ToString() : 1.ToString());
    }

    /// <summary>
    /// Unlike ChallengeSuccess, this leaves multLevelFinishTimes and multLevelDifficulty untouched.
    /// </summary>
    public void ChallengeFail()
    {
        // 失败时候关卡统计事件 -- 后台里成功率（主要）
        MrAdManager.LevelFail("level" + GameData.Instance.currentLevelID.ToString());

        int failCount = PlayerPrefs.GetInt("FailCount", 0);
        failCount++;
        PlayerPrefs.SetInt("FailCount", failCount);
        PlayerPrefs.SetInt("SuccessCount", 0);

        UIManager.Instance.GetPanel(PanelType.GamePanel).OnExit();
        SoundControl.Instance.PlaySound("Lose01", 1f);
        OnEnter();

        // The rank text is hidden and the reward zeroed, so the shown x0 matches what any exit
        // path would grant.
        resultTxt.enabled = false;
        if (!HuaWeiVipController.ins.IsOpenVIP)
        {
            rewardDiamondObj.SetActive(true);
        }
        rewardDiamondNum = 0;
        rewardDiamondTxt.text = "x" + rewardDiamondNum.ToString();

        victoryTxt.gameObject.SetActive(false);
        failTxt.gameObject.SetActive(true);

        rewardBtn.gameObject.SetActive(false);
        // With the reward and ad buttons hidden, only the main button is offered to leave.
        doubleBtn.gameObject.SetActive(false);

        mainBtn.gameObject.SetActive(true);

        GameController.EventDispatcher.DispatchEvent("event_triggertrycar");
        MrAdManager.Event("multi_end", 0.ToString());
    }

    /// <summary>
    /// Reveals one row every 0.3 s in rankNameList order and marks the row whose position equals
    /// rankResult. Names beyond the number of rows are skipped without a wait. WaitForSeconds uses
    /// scaled time, so a timeScale of 0 halts the reveal.
    /// </summary>
    IEnumerator DisplayRank(int rankResult)
    {
        int rankNum = GameContrl.rankNameList.Count;
        for (int i = 0; i < rankNum; i++)
        {
            if(i <= rankItems.Length - 1)
            {
                rankItems[i].Display(i + 1, GameContrl.rankNameList[i], i + 1 == rankResult);
                yield return new WaitForSeconds(0.3f);
            }
        }
    }

    /// <summary>
    /// Shows an AI finisher in row rank - 1 when that row exists; ranks above the row count are
    /// ignored.
    /// </summary>
    public void DisplayAIRank(int rank, string playerName)
    {
        if (rank - 1 <= rankItems.Length - 1)
        {
            rankItems[rank - 1].Display(rank, playerName, false);
        }
    }

    /// <summary>
    /// For a price of 1, grants five times rewardDiamondNum (rank 1: 25) and leaves through the
    /// same return sequence. On failure only the event is logged and the panel stays open.
    /// </summary>
    public void PayForReward()
    {
        TJIap.Param param = new TJIap.Param();
        param.product.price = 1;
        param.product.name = "五倍领取";
        param.product.description = "五倍领取";
        param.cbi[EventType.发放奖励] = () =>
        {
            CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.diamond, 100, Vector3.zero, 0);
            GameData.Instance.diamondsNum += rewardDiamondNum * 5;
            // 退出当前窗口
            OnExit();

            // 退出游戏界面
            UIManager.Instance.GetPanel(PanelType.GamePanel).OnExit();

            // 进入主界面
            UIManager.Instance.GetPanel(PanelType.MainPanel).OnEnter();
            ((MainPanel)UIManager.Instance.GetPanel(PanelType.MainPanel)).ShowMainPanel();

            SoundControl.Instance.PlaySoundUI("umenucl01");
            EndLessMapCreater.Instance.carChallenge.SetLightNoTweener(false);
            EndLessMapCreater.Instance.carChallenge.UpdateWeather(0, true);
            SoundControl.Instance.StopWeatherBG();
            MrAdManager.Event("pay_five2", "success", "购买成功");
        };
        param.cbi[EventType.不发奖励] = () =>
        {
            MrAdManager.Event("pay_five2", "fail", "购买失败");
        };
        TJIap.Purchase(param);

        MrAdManager.Instance.DelayWakeUp();
    }

    /// <summary>
    /// This and the next two handlers open another panel on top without closing this one.
    /// </summary>
    public void OnFuHuoBtnClick()
    {
        UIManager.Instance.GetPanel(PanelType.FuHuoPanel).OnEnter();
    }

    public void OnShopBtnClick()
    {
        UIManager.Instance.GetPanel(PanelType.MoneyPanel).OnEnter();
    }

    public void OnTryCarBtnClick()
    {
        UIManager.Instance.GetPanel(PanelType.PayTryCarPanel).OnEnter();
    }
}
