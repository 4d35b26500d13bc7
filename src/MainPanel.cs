/*
 * Drives the main screen's labels and buttons. Dispatcher listeners are added in Awake and removed
 * in OnDestroy, and Start fills the labels from GameData and SlotPanel. Each button hands its work
 * to GameController, BuyCarManager, SlotPanel or MrAdManager. For the ad-gated actions, the effect
 * runs only inside the ad's reward callback. Coin purchases change GameData.coinNum directly and
 * then save.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 主界面：金币、钻石、每秒产出，合成棋盘上方的按钮（开始闯关、多人、挑战、快速买车、免费领车、限时加速），
/// 暴击和试车状态。比赛时用 mainCG 隐藏（物体保持激活，棋盘照常产出）。
/// </summary>
public class MainPanel : BasePanel
{
    /// <summary>
    /// 限时加速持续秒数
    /// </summary>
    const float TimePropSeconds = 120;
    /// <summary>
    /// 看一次广告领的免费车数
    /// </summary>
    const int FreeCarCount = 3;

    public CanvasGroup mainCG;
    /// <summary>
    /// 金币、钻石飞入效果
    /// </summary>
    public CurrencyEffect coinCurrencyEffect;
    public CurrencyEffect diamondCurrencyEffect;

    public Text coinTxt;
    public Text diamondTxt;
    /// <summary>
    /// 每秒产出
    /// </summary>
    public Text outputSpeedTxt;
    /// <summary>
    /// 快速买车的价格
    /// </summary>
    public Text quickBuyPriceTxt;
    /// <summary>
    /// 暴击加成标记和剩余次数
    /// </summary>
    public GameObject critObj;
    public Text critTxt;
    /// <summary>
    /// 试车标记和剩余次数
    /// </summary>
    public GameObject tryCarObj;
    public Text tryCarTxt;
    /// <summary>
    /// 限时加速按钮（最高车 10 级起解锁）
    /// </summary>
    public GameObject timePropObj;

    private void Awake()
    {
        // Registered in Awake so that events dispatched before Start are still received. OnDestroy
        // removes the same delegates.
        GameController.EventDispatcher.AddEventListener("event_outputspeed", OnOutputSpeed);
        GameController.EventDispatcher.AddEventListener("event_triggertrycar", OnTriggerTryCar);
    }

    private void OnDestroy()
    {
        GameController.EventDispatcher.RemoveEventListener("event_outputspeed", OnOutputSpeed);
        GameController.EventDispatcher.RemoveEventListener("event_triggertrycar", OnTriggerTryCar);
    }

    private void Start()
    {
        // Starts hidden below max car level 10. UnlockTimeProp shows it later.
        timePropObj.SetActive(GameData.Instance.maxCarLevel >= 10);
        UpdateCritState();
        UpdateTryCarState();
        UpdateCoin(GameData.Instance.coinNum);
        // Passes the return value of UpdateOutputSpeed, which has the same shape as the event
        // payload.
        OnOutputSpeed(SlotPanel.Instance.UpdateOutputSpeed());
    }

    public override void UpdateCoin(double coin)
    {
        // The coin value is converted to decimal for FormatNum, so 1234567 shows as "1.23m".
        // Diamonds are refreshed here too, because this override receives only coins.
        coinTxt.text = ((decimal)coin).FormatNum(2);
        diamondTxt.text = GameData.Instance.diamondsNum.FormatNum(2);
    }

    /// <summary>
    /// 棋盘变化：arg 是所有车的每秒产出，显示的是乘上倍率后的实际收入；快速买车的车和价格也跟着变
    /// </summary>
    private void OnOutputSpeed(object arg)
    {
        // Convert.ToDecimal accepts any numeric payload type. IncomePerSecond turns the raw output
        // into the multiplied income.
        outputSpeedTxt.text = GameController.Instance.IncomePerSecond(Convert.ToDecimal(arg)).FormatNum(2) + "/s";
        int carId = BuyCarManager.Instance.GetQuickCarID();
        // Shows the car level and its price, for example "Lv.5 2.50k".
        quickBuyPriceTxt.text = "Lv." + carId + " " + ((decimal)BuyCarManager.Instance.getCarCoinPrice(carId)).FormatNum(2);
    }

    /// <summary>
    /// 闯关失败后：连续失败 2 次且没有试车次数时，送 3 次高级新车试用
    /// </summary>
    private void OnTriggerTryCar(object arg)
    {
        GameController gameController = GameController.Instance;
        // Nothing happens while try-outs remain. The fail counter is reset, so two more failures
        // are needed before the next grant.
        if (gameController.normalTryTimes == 0 && gameController.normalFailTimes >= 2)
        {
            gameController.normalTryTimes = 3;
            gameController.normalFailTimes = 0;
            UpdateTryCarState();
            TipManager.ins.ShowText("免费试用新车3次");
        }
    }

    public void ShowMainPanel()
    {
        // The CanvasGroup settings hide the panel and block its input without deactivating it, so
        // its event listeners keep running.
        mainCG.alpha = 1;
        mainCG.interactable = true;
        mainCG.blocksRaycasts = true;
        UpdateCoin(GameData.Instance.coinNum);
        SoundControl.Instance.PlaySoundBG("bensound-dance", 1f);
    }

    public void HideMainPanel()
    {
        mainCG.alpha = 0;
        mainCG.interactable = false;
        mainCG.blocksRaycasts = false;
    }

    /// <summary>
    /// 暴击加成剩余次数（Slot.goldNum）
    /// </summary>
    public void UpdateCritState()
    {
        // goldNum is static and shared by every slot.
        critObj.SetActive(Slot.goldNum > 0);
        critTxt.text = Slot.goldNum.ToString();
    }

    /// <summary>
    /// 试车剩余次数（闯关时用高 10 级的车）
    /// </summary>
    public void UpdateTryCarState()
    {
        int times = GameController.Instance.normalTryTimes;
        tryCarObj.SetActive(times > 0);
        tryCarTxt.text = times.ToString();
    }

    /// <summary>
    /// 买了"试用新车十次"：加 10 次试车
    /// </summary>
    public void UpdatePayForTryCarState()
    {
        GameController.Instance.normalTryTimes += 10;
        UpdateTryCarState();
    }

    /// <summary>
    /// 解锁限时加速（重复调用无影响）
    /// </summary>
    public void UnlockTimeProp()
    {
        timePropObj.SetActive(true);
    }

    #region 按钮

    /// <summary>
    /// 开始闯关
    /// </summary>
    public void StartBtnClick()
    {
        SoundControl.Instance.PlaySoundUI("umenucl01");
        GameController.Instance.StartNormalGame();
    }

    /// <summary>
    /// 多人模式
    /// </summary>
    public void MultiplayerBtnClick()
    {
        SoundControl.Instance.PlaySoundUI("umenucl01");
        GameController.Instance.StartMultiplayerGame();
    }

    /// <summary>
    /// 无尽挑战
    /// </summary>
    public void ChallengeBtnClick()
    {
        SoundControl.Instance.PlaySoundUI("umenucl01");
        GameController.Instance.StartChallengeGame();
    }

    /// <summary>
    /// 快速买车：买 BuyCarManager.GetQuickCarID 的车放进空格子。金币车按当前价格扣金币，
    /// 该等级购买次数加一（下次更贵）；看视频车看完广告免费得到
    /// </summary>
    public void QuickBuyBtnClick()
    {
        SoundControl.Instance.PlaySoundUI("umenucl01");
        // Checked before the ad or any charge, so a full board costs nothing.
        if (!SlotPanel.Instance.CheckHaveEmpty())
        {
            TipManager.ins.ShowText("没有多余空位");
            return;
        }
        int carId = BuyCarManager.Instance.GetQuickCarID();
        // A car priced by ad is neither charged coins nor added to the purchase count.
        if (BuyCarManager.Instance.GetCanBuyState(carId) == BuyCarManager.CanBuyState.ad)
        {
            MrAdManager.Instance.ShowIncent(() => BuyCar(carId));
            return;
        }
        double price = BuyCarManager.Instance.getCarCoinPrice(carId);
        // Compared before deducting, so this path never takes coinNum below zero.
        if (GameData.Instance.coinNum < price)
        {
            TipManager.ins.ShowText("金币不足");
            return;
        }
        GameData.Instance.coinNum -= price;
        // Each car level has its own key, for example "CarBuyCount5". Only coin purchases write
        // it.
        PlayerPrefs.SetInt("CarBuyCount" + carId, PlayerPrefs.GetInt("CarBuyCount" + carId, 0) + 1);
        BuyCar(carId);
    }

    private void BuyCar(int carId)
    {
        if (SlotPanel.Instance.CreateCarItemByID(carId))
        {
            // The UI refresh and the save happen only when the car was placed.
            GameController.EventDispatcher.DispatchEvent("event_updatecoin", GameData.Instance.coinNum);
            GameData.Instance.SaveData();
        }
    }

    /// <summary>
    /// 免费领车：看完广告后投放 3 个免费宝箱，格子不够时有空位再投（SlotPanel.StartCheckADCar）
    /// </summary>
    public void FreeCarBtnClick()
    {
        MrAdManager.Instance.ShowIncent(() =>
        {
            // Adds to the counter, so repeated ads accumulate free cars.
            GameController.Instance.freeCarCount += FreeCarCount;
            SlotPanel.Instance.StartCheckADCar();
        });
    }

    /// <summary>
    /// 限时加速：看完广告后 2 分钟内产出 +200%（GameController.up2RateSpeed）
    /// </summary>
    public void TimePropBtnClick()
    {
        MrAdManager.Instance.ShowIncent(() =>
        {
            // SyncSpeed runs after each flag change so that BuyCarManager recomputes the
            // multiplier. The delayed callback clears the flag after 120 seconds.
            GameController.Instance.up2RateSpeed = true;
            BuyCarManager.Instance.SyncSpeed();
            TimerManager.AddDelayTimer("TimeProp", TimePropSeconds, args =>
            {
                GameController.Instance.up2RateSpeed = false;
                BuyCarManager.Instance.SyncSpeed();
            });
        });
    }

    #endregion
}
