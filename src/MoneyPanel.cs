/*
 * Runs the in-game shop panel. Each purchase method fills a TJIap.Param with a price and name,
 * then hands it to TJIap.Purchase with a callback under EventType.发放奖励 that adds diamonds, writes
 * PlayerPrefs keys and sets VIP controller flags. Awake decides which "not yet owned" markers and
 * ad entries show. Start reloads saved purchase times for owned cards and packages, and Update
 * turns those times into countdowns through GetLevelTime. OnEnter and OnExit animate the panel in
 * and out with DOTween, guarded by the Closing flag.
 */
using DG.Tweening;
using System;
using TJ;
using TJ.DevKit;
using UnityEngine;
using UnityEngine.UI;
using EventType = TJ.DevKit.EventType;

public class MoneyPanel : BasePanel
{
    public GameObject ads, property, propertyItem, shop, fuhuoAds, onVocationAds;
    /// <summary>
    /// Indexed 0 day card, 1 week card, 2 month card, 3 new-player package, 4 super package; each
    /// marker is shown while that item is not owned and hidden by the matching reward callback.
    /// </summary>
    public GameObject[] unGetGo;
    /// <summary>
    /// Countdown texts for indices 0–3 (day, week, month, new package); Update writes them only
    /// while the matching flag is set.
    /// </summary>
    public Text[] levelTime;
    public Text fuhuo_timer;
    private CanvasGroup CG;
    public Transform panelRoot;
    /// <summary>
    /// True from the start of a close animation until it completes, so OnExit does not stack a
    /// second close.
    /// </summary>
    private bool Closing;
    /// <summary>
    /// Effect origins for Pay, indexed by the same 0–5 tier index.
    /// </summary>
    public Transform[] coinfactorys;

    /// <summary>
    /// In-memory purchase moments that GetLevelTime counts down from, set either from PlayerPrefs
    /// in Start or directly in a reward callback.
    /// </summary>
    private DateTime BuyDayCardTime;
    private DateTime BuyWeekCardTime;
    private DateTime BuyMonthCardTime;
    private DateTime BuyNewPackageCardTime;
    private DateTime BuyFuHuoPackageTime;
    private void Awake()
    {
        foreach (Text t in levelTime)
        {
            t.gameObject.SetActive(false);
        }

        fuhuo_timer.gameObject.SetActive(false);

        // Markers start visible for anything the VIP controller does not report as owned.
        unGetGo[0].SetActive(!HuaWeiVipController.ins.IsDayCardUser);
        unGetGo[1].SetActive(!HuaWeiVipController.ins.IsWeekCardUser);
        unGetGo[2].SetActive(!HuaWeiVipController.ins.IsMonthCardUser);
        unGetGo[3].SetActive(!HuaWeiVipController.ins.NewPackage);
        unGetGo[4].SetActive(!HuaWeiVipController.ins.SuperPackage);
        propertyItem.SetActive(false);
        shop.SetActive(true);

        if (!HuaWeiVipController.ins.IsOpenVIP)
        {
            property.SetActive(false);
        }

        // The ad entries change only when TJCfg.WaitForData runs this callback; until then Awake
        // leaves them in their scene state.
        TJCfg.WaitForData(() => {
            fuhuoAds.SetActive(TJCfg.adOpen);
            onVocationAds.SetActive(TJCfg.adOpen);
            ads.SetActive(TJCfg.adOpen);
        });
    }

    private void CloseBtnClick()
    {
        SoundControl.Instance.PlaySoundUI("umenucl01");
        this.OnExit();
    }

    public override void OnEnter()
    {
        base.gameObject.SetActive(true);
        // Scale and alpha start at zero so the 0.2 s tweens below grow and fade the panel in;
        // SetUpdate(true) makes both run on unscaled time, so they still play while timeScale is
        // 0.
        this.panelRoot.localScale = Vector3.zero;
        CG = base.gameObject.GetOrAddComponent<CanvasGroup>();
        // This kills a close fade and shrink that may still be running from OnExit; otherwise they
        // would keep pulling alpha back to 0 and hide the panel while it opens.
        CG.DOKill();
        this.panelRoot.DOKill();
        this.CG.alpha = 0f;
        this.CG.DOFade(1f, 0.2f).SetUpdate(true).SetEase(Ease.Linear);
        this.panelRoot.DOScale(Vector3.one, 0.2f).SetUpdate(true).SetEase(Ease.OutBack);
        // Cleared here because killing a running close also drops its OnComplete, which would
        // otherwise leave Closing stuck at true and block every later OnExit.
        this.Closing = false;
    }

    public override void OnExit()
    {
        // A second call while the close tweens run returns here, so the completion work is queued
        // only once.
        if (this.Closing)
            return;
        this.Closing = true;
        this.CG.DOKill();
        this.CG.DOFade(0f, 0.2f).SetUpdate(true).SetEase(Ease.InBack);
        // The object is deactivated, Closing cleared and the timer named "UpSpeedPanelShowTime"
        // destroyed only after the shrink finishes.
        this.panelRoot.DOScale(Vector3.zero, 0.2f).SetUpdate(true).SetEase(Ease.InBack).OnComplete(() =>
        {
            base.gameObject.SetActive(false);
            this.Closing = false;
            TimerManager.Destroy("UpSpeedPanelShowTime");
        });
    }

    /// <summary>
    /// Index 0–5 selects a diamond tier: price 6→30, 30→180, 68→420, 128→960, 328→2250, 648→5700
    /// diamonds. Any other index leaves the product unset with no reward callback, yet the failure
    /// toast and Purchase still run. Each reward lambda captures index to start the effect at
    /// coinfactorys[index].
    /// </summary>
    public void Pay(int index)
    {
        var param = new TJIap.Param();
        switch (index)
        {
            case 0:
                param.product.price = 6f;
                param.product.name = "钻石30";
                param.product.description = "钻石30";
                param.cbi[EventType.发放奖励] = () =>
                {
                    CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.diamond, 100, coinfactorys[index].transform.position, 0);
                    GameData.Instance.diamondsNum += 30;
                };
                break;
            case 1:
                param.product.price = 30;
                param.product.name = "钻石180";
                param.product.description = "钻石180";
                param.cbi[EventType.发放奖励] = () =>
                {
                    CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.diamond, 100, coinfactorys[index].transform.position, 0);
                    GameData.Instance.diamondsNum += 180;
                };
                break;
            case 2:
                param.product.price = 68f;
                param.product.name = "钻石420";
                param.product.description = "钻石420";
                param.cbi[EventType.发放奖励] = () =>
                {
                    CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.diamond, 100, coinfactorys[index].transform.position, 0);
                    GameData.Instance.diamondsNum += 420;
                };
                break;
            case 3:
                param.product.price = 128f;
                param.product.name = "钻石960";
                param.product.description = "钻石960";
                param.cbi[EventType.发放奖励] = () =>
                {
                    CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.diamond, 100, coinfactorys[index].transform.position, 0);
                    GameData.Instance.diamondsNum += 960;
                };
                break;
            case 4:
                param.product.price = 328f;
                param.product.name = "钻石2250";
                param.product.description = "钻石2250";
                param.cbi[EventType.发放奖励] = () =>
                {
                    CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.diamond, 100, coinfactorys[index].transform.position, 0);
                    GameData.Instance.diamondsNum += 2250;
                };
                break;
            case 5:
                param.product.price = 648f;
                param.product.name = "钻石5700";
                param.product.description = "钻石5700";
                param.cbi[EventType.发放奖励] = () =>
                {
                    CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.diamond, 100, coinfactorys[index].transform.position, 0);
                    GameData.Instance.diamondsNum += 5700;
                };
                break;
        }
        // The failure callback is shared by every tier and only shows a toast.
        param.cbi[EventType.不发奖励] = () => TJApp.ShowToast("支付失败");
        TJIap.Purchase(param);

        // Every purchase method in this panel calls DelayWakeUp right after Purchase.
        MrAdManager.Instance.DelayWakeUp();
    }

    public void OnNewPackage()
    {
        var param = new TJIap.Param();
        param.product.price = 8;
        param.product.name = "新手礼包";
        param.product.description =  "新手礼包";
        param.cbi[EventType.发放奖励] = () =>
        {
            // The full timestamp is what Start parses back into BuyNewPackageCardTime; the
            // date-only string below is a separate per-day marker.
            PlayerPrefs.SetString("BuyNewPackageTime", DateTime.Now.ToString());
            HuaWeiVipController.ins.NewPackage = true;
           
            // 钻石信息
            CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.diamond, 100, Vector3.zero, 0);
            GameData.Instance.diamondsNum += 30;
            PlayerPrefs.SetString("NewPackageGetDiamonds", DateTime.Now.Date.ToString());

            PlayerPrefs.SetInt("NewPackageIsBuy", 1);
            unGetGo[3].SetActive(false);
            levelTime[3].gameObject.SetActive(true);

            // Setting the field here lets Update show the 7-day countdown from this moment without
            // waiting for Start to reload it.
            BuyNewPackageCardTime = DateTime.Now;
        };
        TJIap.Purchase(param);

        MrAdManager.Instance.DelayWakeUp();
    }

    /// <summary>
    /// Grants 50 diamonds and a stored flag. Unlike the new-player package it has no countdown, and
    /// it reports success or failure through MrAdManager.Event.
    /// </summary>
    public void OnSuperPackage()
    {
        var param = new TJIap.Param();
        param.product.price = 58;
        param.product.name = "超值大礼包";
        param.product.description = "超值大礼包";
        param.cbi[EventType.发放奖励] = () =>
        {
            // 超值礼包信息处理
            PlayerPrefs.SetInt("IsHaveSuperPackage", 1);
            HuaWeiVipController.ins.SuperPackage = true;
            // 钻石信息
            CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.diamond, 100, Vector3.zero, 0);
            GameData.Instance.diamondsNum += 50;
            PlayerPrefs.SetString("SuperPackageGetDiamonds", DateTime.Now.Date.ToString());

            unGetGo[4].SetActive(false);

            MrAdManager.Event("pay_value", "success", "购买成功");
        };
        param.cbi[EventType.不发奖励] = () =>
        {
            MrAdManager.Event("pay_value", "fail", "购买失败");
        };

        TJIap.Purchase(param);

        MrAdManager.Instance.DelayWakeUp();
    }

    /// <summary>
    /// Index 0, 1 or 2 buys a day, week or month card for 8, 38 or 158, granting 30, 35 or 40
    /// diamonds at once; Update then counts the card down over 1, 7 or 30 days from its purchase
    /// time.
    /// </summary>
    public void OnVipBtnClick(int index)
    {
        var param = new TJIap.Param();
        switch (index)
        {
            case 0:
                param.product.price = 8f;
                param.product.name = "日卡";
                param.product.description = "日卡";
                param.cbi[EventType.发放奖励] = () =>
                {
                    // Each card writes two keys under its own prefix: the full purchase time that
                    // Start parses back, and a date-only marker for the day the diamonds were
                    // given.
                    PlayerPrefs.SetString("BuyDayCardTime", DateTime.Now.ToString());
                    unGetGo[0].SetActive(false);
                    CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.diamond, 100, Vector3.zero, 0);
                    GameData.Instance.diamondsNum += 30;
                    TipManager.ins.ShowText("今日会员奖励" + 30 + "钻石已到账");
                    PlayerPrefs.SetString("DayCardUserGetDiamondsRewardTimes", DateTime.Now.Date.ToString());
                    HuaWeiVipController.ins.IsDayCardUser = true;
                    HuaWeiVipController.ins.VipChangeAdsState();

                    // The flag and this field change in the same callback, so Update never sees
                    // the card flag without a purchase time to count from.
                    BuyDayCardTime = DateTime.Now;
                    levelTime[0].gameObject.SetActive(true);
                };
                break;
            case 1:
                param.product.price = 38f;
                param.product.name = "周卡";
                param.product.description = "周卡";
                param.cbi[EventType.发放奖励] = () =>
                {
                    PlayerPrefs.SetString("BuyWeekCardTime", DateTime.Now.ToString());
                    unGetGo[1].SetActive(false);
                    CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.diamond, 100, Vector3.zero, 0);
                    GameData.Instance.diamondsNum += 35;
                    TipManager.ins.ShowText("今日会员奖励" + 35 + "钻石已到账");
                    PlayerPrefs.SetString("WeekCardUserGetDiamondsRewardTimes", DateTime.Now.Date.ToString());
                    HuaWeiVipController.ins.IsWeekCardUser = true;
                    HuaWeiVipController.ins.VipChangeAdsState();

                    BuyWeekCardTime = DateTime.Now;
                    levelTime[1].gameObject.SetActive(true);
                };
                break;
            case 2:
                param.product.price = 158;
                param.product.name = "月卡";
                param.product.description = "月卡";
                param.cbi[EventType.发放奖励] = () =>
                {
                    PlayerPrefs.SetString("BuyMonthCardTime", DateTime.Now.ToString());
                    unGetGo[2].SetActive(false);
                    CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.diamond, 100, Vector3.zero, 0);
                    GameData.Instance.diamondsNum += 40;
                    TipManager.ins.ShowText("今日会员奖励" + 40 + "钻石已到账");
                    PlayerPrefs.SetString("MonthCardUserGetDiamondsRewardTimes", DateTime.Now.Date.ToString());
                    HuaWeiVipController.ins.IsMonthCardUser = true;
                    HuaWeiVipController.ins.VipChangeAdsState();

                    BuyMonthCardTime = DateTime.Now;
                    levelTime[2].gameObject.SetActive(true);
                };
                break;
        }
        TJIap.Purchase(param);

        MrAdManager.Instance.DelayWakeUp();
    }

    /// <summary>
    /// Adds 10 to a stored count, starting from 0 when the key is absent, so two purchases give 20.
    /// The 7-day countdown in fuhuo_timer runs from the time saved below.
    /// </summary>
    public void FuHuoPackage()
    {
        var param = new TJIap.Param();
        param.product.price = 10f;
        param.product.name = "复活大礼包";
        param.product.description = "复活大礼包";
        param.cbi[EventType.发放奖励] = () =>
        {
            PlayerPrefs.SetInt("FuHuoPackage", PlayerPrefs.GetInt("FuHuoPackage", 0) + 10);
            CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.diamond, 100, Vector3.zero, 0);
            GameData.Instance.diamondsNum += 30;
            PlayerPrefs.SetString("FuHuoPackageBuyTime", DateTime.Now.ToString());
            HuaWeiVipController.ins.VipChangeAdsState();

            BuyFuHuoPackageTime = DateTime.Now;
            HuaWeiVipController.ins.FuHuoPackage = true;
            fuhuo_timer.gameObject.SetActive(true);
        };
        TJIap.Purchase(param);

        MrAdManager.Instance.DelayWakeUp();
    }

    /// <summary>
    /// Price 668 for 6000 diamonds and a stored flag; only a reward callback is registered.
    /// </summary>
    public void OnVacationPackage()
    {
        var param = new TJIap.Param();
        param.product.price = 668f;
        param.product.name = "暑期特惠大礼包";
        param.product.description = "暑期特惠大礼包";

        param.cbi[EventType.发放奖励] = () =>
        {
            CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.diamond, 100, Vector3.zero, 0);
            GameData.Instance.diamondsNum += 6000;
            PlayerPrefs.SetInt("IsHaveOnVacationPackage", 1);
            HuaWeiVipController.ins.VipChangeAdsState();
        };

        TJIap.Purchase(param);
        MrAdManager.Instance.DelayWakeUp();
    }

    /// <summary>
    /// Price 6 for 50 diamonds. The callback stores a purchase time, a date-only marker and a
    /// bought flag, and shows no countdown in this panel.
    /// </summary>
    public void OnFirstBuyPay()
    {
        var param = new TJIap.Param();
        param.product.price = 6f;
        param.product.name = "首充礼包";
        param.product.description = "首充礼包";

        param.cbi[EventType.发放奖励] = () =>
        {
            PlayerPrefs.SetString("FirstBuyPackageBuyTime", DateTime.Now.ToString());
            CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.diamond, 100, Vector3.zero, 0);
            GameData.Instance.diamondsNum += 50;
            HuaWeiVipController.ins.VipChangeAdsState();
            PlayerPrefs.SetString("FirstBuyPackageGetDiamonds", DateTime.Now.Date.ToString());
            PlayerPrefs.SetInt("HaveBuyFirstBuyPackage", 1);
        };

        TJIap.Purchase(param);
        MrAdManager.Instance.DelayWakeUp();
    }

    /// <summary>
    /// Rewrites each countdown every frame, but only for entitlements whose flag is set. The day
    /// counts passed (1, 7, 30, 7, 7) are the durations measured from each purchase time.
    /// </summary>
    private void Update()
    {
        if (HuaWeiVipController.ins.IsDayCardUser)
        {
            levelTime[0].text = GetLevelTime(BuyDayCardTime, 1);
        }

        if (HuaWeiVipController.ins.IsWeekCardUser)
        {
            levelTime[1].text = GetLevelTime(BuyWeekCardTime, 7);
        }

        if (HuaWeiVipController.ins.IsMonthCardUser)
        {
            levelTime[2].text = GetLevelTime(BuyMonthCardTime, 30);
        }

        if (HuaWeiVipController.ins.NewPackage)
        {
            levelTime[3].text = GetLevelTime(BuyNewPackageCardTime, 7);
        }

        if (HuaWeiVipController.ins.FuHuoPackage)
        {
            fuhuo_timer.text = GetLevelTime(BuyFuHuoPackageTime, 7);
        }
    }

    /// <summary>
    /// Re-shows the countdowns of items already owned and parses their saved purchase times, so
    /// Update counts from the real purchase moment rather than from a default DateTime.
    /// </summary>
    private void Start()
    {
        if (HuaWeiVipController.ins.IsDayCardUser)
        {
            //获取剩余时间
            levelTime[0].gameObject.SetActive(true);

            // 获取购买时间
            BuyDayCardTime = Convert.ToDateTime(PlayerPrefs.GetString("BuyDayCardTime"));
        }

        if (HuaWeiVipController.ins.IsWeekCardUser)
        {
            //获取剩余时间
            levelTime[1].gameObject.SetActive(true);

            // 获取购买时间
            BuyWeekCardTime = Convert.ToDateTime(PlayerPrefs.GetString("BuyWeekCardTime"));
        }

        if (HuaWeiVipController.ins.IsMonthCardUser)
        {
            //获取剩余时间
            levelTime[2].gameObject.SetActive(true);

            // 获取购买时间
            BuyMonthCardTime = Convert.ToDateTime(PlayerPrefs.GetString("BuyMonthCardTime"));
        }

        if (HuaWeiVipController.ins.NewPackage)
        {
            //获取剩余时间
            levelTime[3].gameObject.SetActive(true);

            // 获取购买时间
            BuyNewPackageCardTime = Convert.ToDateTime(PlayerPrefs.GetString("BuyNewPackageTime"));
        }

        if (HuaWeiVipController.ins.FuHuoPackage)
        {
            //获取剩余时间
            fuhuo_timer.gameObject.SetActive(true);

            // 获取购买时间
            BuyFuHuoPackageTime = Convert.ToDateTime(PlayerPrefs.GetString("FuHuoPackageBuyTime"));
        }
    }

    /// <summary>
    /// Remaining seconds are the purchase time plus days×86400, minus now. Example: a week card
    /// bought 2 days ago gives -172800 + 604800 = 432000 s, which is five days. The cast to long
    /// drops the fraction, and once the period has passed the value goes negative and is passed on
    /// as is.
    /// </summary>
    private string GetLevelTime(DateTime buyTime, int days)
    {
        return UtilTools.TimeFormatWitDay((long)((buyTime - DateTime.Now).TotalSeconds + (days * 24 * 3600)));
    }
}
