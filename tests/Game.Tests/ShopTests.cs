/*
 * Checks the store and meta panels by calling panel methods through Scene. With TJIap.TestPaid
 * false every purchase fails with no reward. With it true each product grants its diamonds, flags
 * and timers. Card expiry and daily payouts are tested across restarts that read time strings from
 * the prefs file. Settings, the player name and ad-backed info panels are checked too. Log
 * captures console output so tests can look for toasts, analytics events and ad and URL calls.
 * Restart tests call Program.Quit and then Scene.Start with keepPrefs, so only saved prefs carry
 * state over.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class ShopTests
{
    /// <summary>What the game printed while the commands ran (toasts and analytics events are logged).</summary>
    static string Log(params string[] lines)
    {
        // The console writer is restored in finally, so a failing command does not leave later
        // output captured.
        var old = Console.Out;
        var w = new StringWriter();
        Console.SetOut(w);
        try { foreach (var l in lines) Scene.Do(l); }
        finally { Console.SetOut(old); }
        return w.ToString();
    }

    /// <summary>
    /// Read as decimal; the int expectations below convert to it implicitly in Assert.Equal.
    /// </summary>
    static decimal Diamonds => GameData.Instance.diamondsNum;
    static HuaWeiVipController Vip => HuaWeiVipController.ins;

    /// <summary>
    /// On the huawei channel with TestPaid reset to false, every purchase call is answered as
    /// unpaid. No diamonds, cards, packages, try-car count or skipped level are granted, and time
    /// is not left paused.
    /// </summary>
    [Fact]
    public void EveryPurchaseIsAnsweredUnpaidWithoutReward()
    {
        Scene.Start(channel: "huawei");
        var log = Log("call Canvas/MoneyPanel MoneyPanel.OnEnter", "call Canvas/MoneyPanel MoneyPanel.Pay 3",
            "call Canvas/MoneyPanel MoneyPanel.OnVipBtnClick 2", "call Canvas/MoneyPanel MoneyPanel.OnNewPackage",
            "call Canvas/MoneyPanel MoneyPanel.OnSuperPackage", "call Canvas/MoneyPanel MoneyPanel.FuHuoPackage",
            "call Canvas/MoneyPanel MoneyPanel.OnVacationPackage", "call Canvas/MoneyPanel MoneyPanel.OnFirstBuyPay",
            "call Canvas/PayPanel PayPanel.OnPay 5", "call Canvas/FirstBuyPanel FirstBuyPanel.OnPay",
            "call Canvas/FuHuoPanel FuHuoPanel.OnBuyFuHuoPackage", "call Canvas/NewPackagePanel NewPackagePanel.OnBuy",
            "call Canvas/OnVocationPackage OnVocationPackage.OnBuy", "call Canvas/OutPutPanel OutPutPanel.OnBuy",
            "call Canvas/PayTryCarPanel PayTryCarPanel.OnEnter", "call Canvas/PayTryCarPanel PayTryCarPanel.PayForTryCar",
            "call MenuCanvas/ShowTipPanel/SkipPanel SkipPanel.Enter", "call MenuCanvas/ShowTipPanel/SkipPanel SkipPanel.SurePay", "wait 1");

        // Counts the occurrences of the marker: 15, one per purchase call. The three Enter calls
        // only open panels.
        Assert.Equal(15, log.Split(": unpaid").Length - 1);
        foreach (var failed in new[] { "[toast] 支付失败", "pay_value 1=fail", "pay_revive 1=fail", "pay_tiro 1=fail", "pay_summer 1=fail", "store_coin1 1=fail" })
            Assert.Contains(failed, log);
        Assert.Equal("0", Scene.Text("Canvas/MainPanel/diamondTxt"));
        Assert.Equal("0", Scene.Text("Canvas/MainPanel/tryCarTxt"));
        // PayTryCarPanel.OnEnter pauses time; the failed payment must still set the time scale
        // back to 1.
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Vip.IsMonthCardUser || Vip.NewPackage || Vip.SuperPackage || Vip.FuHuoPackage || Vip.DoubleAdditionForever);
        Assert.Equal(0, PlayerPrefs.GetInt("FuHuoPackage"));
        Assert.Equal(1, GameManager.Instance.level);
        Assert.Empty(EngineLoop.Exceptions);
    }

    /// <summary>
    /// OnExit followed at once by OnEnter, during the closing animation, must end with the panel
    /// open at full scale, not closed by the earlier exit.
    /// </summary>
    [Fact]
    public void MoneyPanelReopenedWhileItClosesStaysOpen()
    {
        Scene.Start();
        Scene.Do("call Canvas/MoneyPanel MoneyPanel.OnEnter");
        Scene.Do("wait 0.5");
        Scene.Do("call Canvas/MoneyPanel MoneyPanel.OnExit");
        Scene.Do("call Canvas/MoneyPanel MoneyPanel.OnEnter");
        Scene.Do("wait 0.5");
        Assert.True(Scene.Find("Canvas/MoneyPanel").activeSelf);
        Assert.Equal(Vector3.one, Scene.Find("Canvas/MoneyPanel").GetComponent<MoneyPanel>().panelRoot.localScale);
    }

    [Fact]
    public void MoneyPanelGrantsEachProductWhenPaid()
    {
        Scene.Start(channel: "huawei");
        TJIap.TestPaid = true;
        var money = Scene.Find("Canvas/MoneyPanel").GetComponent<MoneyPanel>();
        Scene.Do("call Canvas/MoneyPanel MoneyPanel.OnEnter");
        // Diamonds granted by MoneyPanel.Pay index 0 to 5, in order.
        var bundles = new[] { 30, 180, 420, 960, 2250, 5700 };
        for (int i = 0; i < 6; i++)
        {
            var before = Diamonds;
            Scene.Do("call Canvas/MoneyPanel MoneyPanel.Pay " + i);
            Assert.Equal(bundles[i], Diamonds - before);
        }

        // Day, week and month cards as (daily diamonds, days). The timer shows the days left minus
        // one before the clock, e.g. (35, 7) gives "6天23:59:", while a one-day card shows only the
        // clock.
        var cards = new[] { (30, 1), (35, 7), (40, 30) };
        for (int i = 0; i < 3; i++)
        {
            var before = Diamonds;
            Scene.Do("call Canvas/MoneyPanel MoneyPanel.OnVipBtnClick " + i);
            Assert.Equal(cards[i].Item1, Diamonds - before);
            Assert.Equal("今日会员奖励" + cards[i].Item1 + "钻石已到账", Scene.Text("Canvas/TipManager/tipTxt"));
            Assert.False(money.unGetGo[i].activeSelf);
            Assert.True(money.levelTime[i].gameObject.activeSelf);
            Assert.StartsWith(cards[i].Item2 > 1 ? cards[i].Item2 - 1 + "天23:59:" : "23:59:", money.levelTime[i].text);
        }
        Assert.True(Vip.IsDayCardUser && Vip.IsWeekCardUser && Vip.IsMonthCardUser);

        // Each pack gives the MoneyPanel method, the diamonds it must add and a check run after
        // the call. FuHuoPackage also sets the pref to 10 with a six-day timer.
        var packs = new (string call, int diamonds, Func<bool> granted)[]
        {
            ("OnNewPackage", 30, () => Vip.NewPackage && !money.unGetGo[3].activeSelf && money.levelTime[3].text.StartsWith("6天23:59:")),
            ("OnSuperPackage", 50, () => Vip.SuperPackage && !money.unGetGo[4].activeSelf),
            ("FuHuoPackage", 30, () => Vip.FuHuoPackage && PlayerPrefs.GetInt("FuHuoPackage") == 10 && money.fuhuo_timer.text.StartsWith("6天")),
            ("OnVacationPackage", 6000, () => PlayerPrefs.GetInt("IsHaveOnVacationPackage") == 1),
            ("OnFirstBuyPay", 50, () => PlayerPrefs.GetInt("HaveBuyFirstBuyPackage") == 1),
        };
        foreach (var (call, diamonds, granted) in packs)
        {
            var before = Diamonds;
            Scene.Do("call Canvas/MoneyPanel MoneyPanel." + call);
            Assert.Equal(diamonds, Diamonds - before);
            // The call name is the failure message, so a failing pack is named in the output.
            Assert.True(granted(), call);
        }
        Assert.Empty(EngineLoop.Exceptions);
    }

    /// <summary>
    /// On the oppo channel the pack panels each grant their diamonds and close within 0.5 s. The
    /// output pack doubles income, the try-car pack unpauses and gives 10 uses, the paid reward
    /// adds 10 diamonds and the skip moves the player to level 2.
    /// </summary>
    [Fact]
    public void PackPanelsGrantTheirRewardWhenPaidAndClose()
    {
        Scene.Start(channel: "oppo");
        TJIap.TestPaid = true;
        Scene.Do("call Canvas/PayPanel PayPanel.OnPay 2");
        // PayPanel index 2 pays the same 420 as MoneyPanel index 2.
        Assert.Equal(420, Diamonds);

        foreach (var (panel, buy, diamonds) in new[] { ("FirstBuyPanel", "OnPay", 50), ("FuHuoPanel", "OnBuyFuHuoPackage", 30),
                     ("NewPackagePanel", "OnBuy", 30), ("OnVocationPackage", "OnBuy", 6000) })
        {
            var before = Diamonds;
            Scene.Do($"call Canvas/{panel} {panel}.OnEnter");
            Scene.Do($"call Canvas/{panel} {panel}.{buy}");
            Scene.Do("wait 0.5");
            Assert.Equal(diamonds, Diamonds - before);
            Assert.False(Scene.Find("Canvas/" + panel).activeSelf, panel);
        }
        // The FuHuo pack's 10 revives show on the game panel counter.
        Assert.Equal("10", Scene.Find("Canvas/GamePanel").GetComponent<GamePanel>().fuHuoTimes.text);
        Assert.True(Vip.FuHuoPackage && Vip.NewPackage);
        Assert.Equal(1, PlayerPrefs.GetInt("HaveBuyFirstBuyPackage"));

        var income = GameController.Instance.IncomePerSecond(10);
        Scene.Do("call Canvas/OutPutPanel OutPutPanel.OnBuy");
        // Compares IncomePerSecond(10) before and after the buy: the pack doubles it.
        Assert.Equal(income * 2, GameController.Instance.IncomePerSecond(10));

        Scene.Do("call Canvas/PayTryCarPanel PayTryCarPanel.OnEnter");
        Assert.Equal(0f, Time.timeScale);
        Scene.Do("call Canvas/PayTryCarPanel PayTryCarPanel.PayForTryCar");
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal("10", Scene.Text("Canvas/MainPanel/tryCarTxt"));

        GameData.Instance.currentLevelID = 2;
        Scene.Do("call Canvas/ResultPanel ResultPanel.ChallengeSuccess");   // level 2 pays 2 diamonds
        var won = Diamonds;
        Scene.Do("call Canvas/ResultPanel ResultPanel.PayForReward");
        Assert.Equal(10, Diamonds - won);

        Scene.Do("call MenuCanvas/ShowTipPanel/SkipPanel SkipPanel.SurePay");
        // The paid skip saves level 2 in LastLevel and moves GameManager to it.
        Assert.Equal(2, PlayerPrefs.GetInt("LastLevel"));
        Assert.Equal(2, GameManager.Instance.level);
        Assert.Empty(EngineLoop.Exceptions);
    }

    /// <summary>Restarts on a channel with the purchase times and last-paid days set as if written at those times.</summary>
    static void RestartWith(string channel, params (string key, DateTime? time)[] prefs)
    {
        // Times are written with DateTime.ToString in the current culture; entries with a null
        // time are left untouched.
        foreach (var (key, time) in prefs)
            if (time.HasValue) PlayerPrefs.SetString(key, time.Value.ToString());
        Program.Quit();
        Scene.Start(keepPrefs: true, channel: channel);
    }

    /// <summary>
    /// A day card bought 25 h ago and a new package from 8 days ago have run out, while the
    /// 6-day-old week card and the 29-day-old month card still hold. Each last payout was
    /// yesterday, so the restart pays 35 + 40 = 75 once.
    /// </summary>
    [Fact]
    public void CardsLastTheirPeriodAndPayDailyDiamondsOnceADay()
    {
        var now = DateTime.Now;
        var yesterday = now.Date.AddDays(-1);
        Scene.Start(channel: "huawei");
        RestartWith("huawei", ("BuyDayCardTime", now.AddHours(-25)), ("DayCardUserGetDiamondsRewardTimes", yesterday),
            ("BuyWeekCardTime", now.AddDays(-6)), ("WeekCardUserGetDiamondsRewardTimes", yesterday),
            ("BuyMonthCardTime", now.AddDays(-29)), ("MonthCardUserGetDiamondsRewardTimes", yesterday),
            ("BuyNewPackageTime", now.AddDays(-8)), ("NewPackageGetDiamonds", yesterday));
        Assert.False(Vip.IsDayCardUser || Vip.NewPackage);
        Assert.True(Vip.IsWeekCardUser && Vip.IsMonthCardUser);
        Assert.Equal(75, Diamonds);
        Assert.Equal("今日会员奖励75钻石已到账", Scene.Text("Canvas/TipManager/tipTxt"));
        Scene.Do("call Canvas/MoneyPanel MoneyPanel.OnEnter");
        var money = Scene.Find("Canvas/MoneyPanel").GetComponent<MoneyPanel>();
        // The week card bought 6 days ago has less than one day left, so its timer starts with the
        // hours.
        Assert.StartsWith("23:", money.levelTime[1].text);
        Assert.True(money.unGetGo[0].activeSelf && !money.unGetGo[1].activeSelf && !money.levelTime[0].gameObject.activeSelf);

        RestartWith("oppo");
        Assert.True(Vip.IsMonthCardUser);
        // A restart on another channel the same day keeps the month card and pays nothing again.
        Assert.Equal(75, Diamonds);

        // huawei: a pending purchase of days becomes the card of that length, once
        PlayerPrefs.SetInt("Buy_Vip_Days", 1);
        // The pending one-day purchase becomes a day card and pays its 30 diamonds: 75 + 30 = 105.
        // Week and month were already paid today, and the pending day count is cleared so it
        // applies only once.
        RestartWith("huawei", ("BuyVipTime", now.AddHours(-1)), ("DayCardUserGetDiamondsRewardTimes", yesterday));
        Assert.True(Vip.IsDayCardUser);
        Assert.Equal(105, Diamonds);
        Assert.Equal(0, PlayerPrefs.GetInt("Buy_Vip_Days"));

        RestartWith("default");
        // On the default channel the VIP state is off and the panel's property object is hidden.
        Assert.False(Vip.IsOpenVIP || Vip.IsMonthCardUser);
        Assert.False(Scene.Find("Canvas/MoneyPanel").GetComponent<MoneyPanel>().property.activeSelf);
        Assert.Empty(EngineLoop.Exceptions);
    }

    /// <summary>
    /// In these prefs 1 means switched off: with both set to 1 the music is silent. Setting values
    /// and music state survive a restart. The two agreement buttons each open one URL, and the
    /// settings panel shows a banner.
    /// </summary>
    [Fact]
    public void SettingsSwitchSoundAndMusicAndKeepThemAfterRestart()
    {
        Scene.Start();
        var log = Log("call Canvas/SettingPanel SettingPanel.OnEnter", "click Canvas/SettingPanel/changeSound",
            "click Canvas/SettingPanel/changeMusic", "call Canvas/SettingPanel SettingPanel.yhxy", "call Canvas/SettingPanel SettingPanel.yszc");
        Assert.Equal((1, 1), (GameData.SoundOpen, GameData.MusicOpen));
        Assert.False(SoundControl.Instance.IsBGPlaying());
        Assert.Contains("[TJAds] banner shown", log);
        Assert.Equal(2, log.Split("AndroidJava tj.tools.unity.AppHelper.LoadUrl(http").Length - 1);
        Program.Quit();

        Scene.Start(keepPrefs: true);
        Assert.Equal((1, 1), (GameData.SoundOpen, GameData.MusicOpen));
        Assert.False(SoundControl.Instance.IsBGPlaying());
        Scene.Do("call Canvas/SettingPanel SettingPanel.OnEnter");
        Scene.Do("click Canvas/SettingPanel/changeMusic");
        Assert.Equal(0, GameData.MusicOpen);
        Assert.True(SoundControl.Instance.IsBGPlaying());
        Scene.Do("click Canvas/SettingPanel/closeBtn");
        Scene.Do("wait 0.5");
        Assert.False(Scene.Find("Canvas/SettingPanel").activeSelf);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void NamePanelShowsRandomizesAndStoresTheName()
    {
        Scene.Start();
        var field = "Canvas/NamePanel/inputField";
        Assert.Equal("高手请改名", Scene.Find(field).GetComponent<UnityEngine.UI.InputField>().text);
        Assert.Equal("高手请改名", GameController.Instance.playName);
        Scene.Do("call Canvas/NamePanel NamePanel.RandomName");
        var random = Scene.Find(field).GetComponent<UnityEngine.UI.InputField>().text;
        // RandomName fills the field with an entry of NameCreater.nameList.
        Assert.Contains(random, NameCreater.nameList);
        Scene.Do($"call {field} InputField.text 小明");
        Scene.Do("call Canvas/NamePanel NamePanel.Submit");
        Assert.Equal("小明", GameController.Instance.playName);
        Program.Quit();

        Scene.Start(keepPrefs: true);
        Assert.Equal("小明", Scene.Find(field).GetComponent<UnityEngine.UI.InputField>().text);
        Assert.Equal("小明", GameController.Instance.playName);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void SubmitRefusesEmptyAndBannedNamesAndKeepsTheStoredOne()
    {
        Scene.Start();
        var field = Scene.Find("Canvas/NamePanel/inputField").GetComponent<UnityEngine.UI.InputField>();
        foreach (var (typed, toast) in new[] { ("", "名字不能为空"), ("我是管 理员", "名字包含敏感词汇"), ("fuck123", "名字包含敏感词汇") })
        {
            // Scene.Do splits on spaces and drops empty entries, so the empty name arrives with no
            // value token and the spaced name as two tokens.
            Scene.Do("call Canvas/NamePanel/inputField InputField.text " + typed);
            Scene.Do("call Canvas/NamePanel NamePanel.Submit");
            Assert.Equal(toast, Scene.Text("Canvas/TipManager/tipTxt"));
            Assert.Equal("高手请改名", field.text);
            Assert.Equal("高手请改名", GameController.Instance.playName);
        }
        // A refused Submit leaves the field, the player name and the stored name at the default.
        Assert.Equal("高手请改名", NameCreater.GetPlayerName());
        Assert.False(NameCreater.CheckInSensitiveList("管家"));
        Assert.Empty(EngineLoop.Exceptions);
    }

    /// <summary>
    /// The currency and speed panels show a banner on enter and close it on exit. The native ad
    /// card deactivates itself as soon as it is enabled, and it calls its no-fill callback once on
    /// oppo and never on the default channel.
    /// </summary>
    [Fact]
    public void InfoPanelsShowWithBannerAndNativeCardHidesWithoutAd()
    {
        Scene.Start();
        foreach (var panel in new[] { "CurrencyPanel", "FastSpeedPanel" })
        {
            var log = Log($"call Canvas/{panel} {panel}.OnEnter");
            Assert.True(Scene.Find("Canvas/" + panel).activeSelf);
            Assert.Contains("[TJAds] banner shown", log);
            log = Log($"click Canvas/{panel}/closeBtn");
            Assert.False(Scene.Find("Canvas/" + panel).activeSelf);
            Assert.Contains("[TJAds] banner closed", log);
        }

        foreach (var (channel, nofill) in new[] { ("default", 0), ("oppo", 1) })
        {
            // A new Start for each channel rebuilds the scene, so the callback is set on that
            // run's card.
            Scene.Start(channel: channel);
            var native = Scene.Find("Canvas/nativeTest");
            Assert.False(native.activeSelf);
            int calls = 0;
            native.GetComponent<nativeTest>().nofillCallback = () => calls++;
            native.SetActive(true);
            Assert.False(native.activeSelf);
            Assert.Equal(nofill, calls);
        }
        Assert.Empty(EngineLoop.Exceptions);
    }
}
