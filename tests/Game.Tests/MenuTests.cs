using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The menu family (UIGameManager, SevenSignManager, SoundsSetting, SkipPanel) and the smaller parts.</summary>
public class MenuTests
{
    /// <summary>
    /// Paths of the settings panel, the game-over panel and the sign-in panel, reused as prefixes
    /// for their children.
    /// </summary>
    const string Set = "MenuCanvas/Menu/SetBtn/SetPanel/Panel", Over = "MenuCanvas/GameOver/PlayerWon", Sign = "MenuCanvas/SevenSignIn/Image";
    static GameManager Gm => GameManager.Instance;
    /// <summary>
    /// Uses activeInHierarchy, so an object counts as off when any parent is inactive, even if its
    /// own flag is on.
    /// </summary>
    static bool On(string path) => Scene.Find(path).activeInHierarchy;

    /// <summary>What the game printed while it ran (analytics events and ads are logged).</summary>
    static string Log(Action run)
    {
        // Swaps Console.Out for a StringWriter; the finally restores the old writer even when run
        // throws, so a failing step does not leave later output captured.
        var old = Console.Out;
        var w = new StringWriter();
        Console.SetOut(w);
        try { run(); }
        finally { Console.SetOut(old); }
        return w.ToString();
    }

    /// <summary>The newest flashing tip text.</summary>
    static string Tip() => Scene.Find("MenuCanvas/ShowTipPanel").GetComponentsInChildren<Text>().Last(t => t.name == "TextTips(Clone)").text;

    [Fact]
    public void MenuTouchStartsPlayAndSettingsShopAndAdMoneyWork()
    {
        Scene.Start();
        Scene.Do("click MenuCanvas/Menu/SetBtn/Image");
        Scene.Do("wait 1.1");
        // The third argument is xUnit's precision in decimal places, so y must round to -315.0
        // once the 1.1 s wait has let the panel settle.
        Assert.Equal(-315f, Scene.Find(Set).transform.localPosition.y, 1);
        Scene.Do("click " + Set + "/SFX");
        Scene.Do("click " + Set + "/SoundSet");
        Assert.True(On(Set + "/SFX/Off") && !On(Set + "/SFX/On") && On(Set + "/SoundSet/Off") && !On(Set + "/SoundSet/On"));
        // After one click on each switch both show Off and both prefs read 1, so 1 stores off; the
        // next SFX click brings Sound back to 0 with On shown.
        Assert.Equal((1, 1), (PlayerPrefs.GetInt("Sound"), PlayerPrefs.GetInt("MusicSound")));
        Scene.Do("click " + Set + "/SFX");
        Assert.True(On(Set + "/SFX/On") && PlayerPrefs.GetInt("Sound") == 0);

        Scene.Do("click MenuCanvas/Menu/ShopBtn");
        Assert.True(On("MenuCanvas/Shop/Panel"));
        Scene.Do("click MenuCanvas/Shop/Panel/AddMoneyBtn");
        // Reloading PlayerPrefs from storage before reading the wallet shows that the 100 from the
        // add-money button was saved, not only held in memory.
        PlayerPrefs.ResetInMemory();
        PlayerPrefs.Load();
        Assert.Equal(100, Gm.wallet.Money);
        Scene.Do("click MenuCanvas/Shop/Panel/BackBtn");
        Assert.False(On("MenuCanvas/Shop/Panel"));

        Scene.Do("click MenuCanvas/Menu/bg");
        // Tapping the menu background starts play: the menu hides, the cutter moves and the
        // restart button appears; restarting undoes all three.
        Assert.True(!On("MenuCanvas/Menu") && Gm.cutter.isMoving && On("MenuCanvas/Game/RestartBtn"));
        Scene.Do("click MenuCanvas/Game/RestartBtn");
        Assert.True(On("MenuCanvas/Menu") && !Gm.cutter.isMoving && !On("MenuCanvas/Game/RestartBtn"));
        // Script errors raised during the steps are gathered in this list rather than failing the
        // test, hence the check at the end.
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void LevelOverPanelShowsWinOrLossAndItsButtonsActOnLevelAndMoney()
    {
        Scene.Start();
        Scene.Do("click MenuCanvas/Menu/bg");
        // The call line names the object, then Type.Method, then the arguments: here a win worth
        // 50 points.
        Scene.Do("call GameManager GameManager.LevelOver true 50");
        Assert.False(Gm.cutter.isMoving);
        Assert.Equal(new[] { "+50", "1", "通关", "三倍领取", "领取" }, new[] { "Image/PointsText", "TopImage/TextNum", "TopImage/TextGo",
            "Get5xBtn/Image/Text", "CollectBtn/Text" }.Select(p => Scene.Text(Over + "/" + p)));
        Assert.True(On(Over + "/Get5xBtn/Image/WinImage"));
        Scene.Do("click " + Over + "/CollectBtn");
        // Collecting a win adds the points as shown: 0 + 50 = 50 money and level 1 becomes 2.
        Assert.Equal((50, 2), (Gm.wallet.Money, Gm.level));
        Assert.True(!On(Over) && On("MenuCanvas/ShowTipPanel/GoodGuidPanel"));

        Scene.Do("click MenuCanvas/Menu/bg");
        Scene.Do("call GameManager GameManager.LevelOver false 20");
        Assert.Equal(new[] { "失败", "跳过本关", "重来" }, new[] { "TopImage/TextGo", "Get5xBtn/Image/Text", "CollectBtn/Text" }.Select(p => Scene.Text(Over + "/" + p)));
        Assert.False(On(Over + "/Get5xBtn/Image/WinImage"));
        Scene.Do("click " + Over + "/CollectBtn");
        // Collecting after a loss of 20 adds only 5 (50 + 5 = 55), keeps level 2 and counts one
        // restart.
        Assert.Equal((55, 2, 1), (Gm.wallet.Money, Gm.level, Gm.reStartCount));

        Scene.Do("click MenuCanvas/Menu/bg");
        Scene.Do("call GameManager GameManager.LevelOver true 10");
        Scene.Do("click " + Over + "/Get5xBtn");
        // Get5xBtn on a win of 10 adds three times the points, 55 + 30 = 85, and advances to level
        // 3.
        Assert.Equal((85, 3), (Gm.wallet.Money, Gm.level));
        Scene.Do("click MenuCanvas/Menu/bg");
        Scene.Do("call GameManager GameManager.LevelOver false 10");
        Scene.Do("click " + Over + "/Get5xBtn");
        // On a loss the same button skips the level: money 85 + 5 = 90, level 4, and LastLevel
        // saved as 4.
        Assert.Equal((90, 4, 4), (Gm.wallet.Money, Gm.level, PlayerPrefs.GetInt("LastLevel")));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void EveryThirdRestartShowsAnInterstitial()
    {
        Scene.Start();
        for (int i = 1; i <= 6; i++)
        {
            var log = Log(() => { Scene.Do("click MenuCanvas/Menu/bg"); Scene.Do("click MenuCanvas/Game/RestartBtn"); });
            Assert.Contains("[event] restart", log);
            Assert.Equal(i % 3 == 0, log.Contains("[TJAds] interstitial"));
            // The restart count runs 1, 2, 0: on the third and sixth restart an interstitial is
            // logged and the count goes back to 0, while the level stays 1.
            Assert.Equal(i % 3, Gm.reStartCount);
        }
        Assert.Equal(1, Gm.level);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void RedeemCodeRefusesBadOrUsedCodesAndTakesEachPrefixOnce()
    {
        Scene.Start();
        Scene.Do("click MenuCanvas/Menu/ConversionBtn");
        // Each pair is a code and the tip it should show. A short code or a wrong prefix is
        // invalid, and a second code with an already used prefix (A, or C again) is refused
        // whatever its digits.
        foreach (var (code, tip) in new[] { ("", "兑换码不能为空"), ("ACSGW0001", "无效的兑换码"), ("XCSGW000123", "无效的兑换码"),
            ("ACSGW000123", "恭喜获得100技能点"), ("ACSGW000456", "该兑换码已失效"), ("BCSGW000123", "恭喜获得50000起始资金"),
            ("CCSGW999999", "恭喜获得与世无争成就、200000起始资金"), ("CCSGW999999", "该兑换码已失效") })
        {
            // Sets the input field's text before each redeem click.
            Scene.Do("call MenuCanvas/ConversionPanel/Panel/InputField InputField.text " + code);
            Scene.Do("click MenuCanvas/ConversionPanel/Panel/RedeemBtn");
            Assert.Equal(tip, Tip());
        }
        // After the three accepted codes REDEEM holds "sss", and the C code has set
        // Achievement1008.
        Assert.Equal(("sss", 1), (PlayerPrefs.GetString("REDEEM"), PlayerPrefs.GetInt("Achievement1008")));
        Scene.Do("click MenuCanvas/ConversionPanel/Panel/ConversionBack");
        // Waiting 0.3 s lets the back button finish hiding the panel.
        Scene.Do("wait 0.3");
        Assert.False(On("MenuCanvas/ConversionPanel"));
        Assert.Empty(EngineLoop.Exceptions);

        // A used code stays used after a restart.
        Program.Quit();
        // Relaunching with kept prefs shows the used B prefix stays refused for new digits.
        Scene.Start(keepPrefs: true);
        Scene.Do("click MenuCanvas/Menu/ConversionBtn");
        Scene.Do("call MenuCanvas/ConversionPanel/Panel/InputField InputField.text BCSGW000789");
        Scene.Do("click MenuCanvas/ConversionPanel/Panel/RedeemBtn");
        Assert.Equal("该兑换码已失效", Tip());
    }

    [Fact]
    public void ConfirmPanelRunsItsActionOnYesOnlyAndOffersCancelLater()
    {
        Scene.Start();
        var ui = Scene.Find("MenuCanvas").GetComponent<UIGameManager>();
        int ran = 0;
        // With the third argument true, the No button is still hidden after 1 s and can be clicked
        // after 2.1 s.
        ui.ShowSurePanel("看视频领奖励？", () => ran++, true);
        Scene.Do("wait 1");
        Assert.True(On("MenuCanvas/SurePanel") && !On("MenuCanvas/SurePanel/Image/NoBtn"));
        var menu = Scene.Find("MenuCanvas").transform;
        Assert.Same(Scene.Find("MenuCanvas/SurePanel").transform, menu.GetChild(menu.childCount - 1));   // drawn over the other panels
        Assert.Equal("看视频领奖励？", Scene.Text("MenuCanvas/SurePanel/Image/Text"));
        Scene.Do("wait 1.1");
        Scene.Do("click MenuCanvas/SurePanel/Image/NoBtn");
        Assert.True(!On("MenuCanvas/SurePanel") && ran == 0);
        ui.ShowSurePanel("确认", () => ran++);
        Scene.Do("click MenuCanvas/SurePanel/Image/YesButton");
        // Yes runs the action once and hides the panel, while No hid it with the action not run.
        Assert.True(!On("MenuCanvas/SurePanel") && ran == 1);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void SignInClaimsTheNextDayOnceADay()
    {
        Scene.Start();
        Scene.Do("click MenuCanvas/Menu/SignButton");
        // The seven day items are labelled days 1 to 7 in order.
        Assert.Equal(Enumerable.Range(1, 7).Select(d => "第 " + d + " 天"), Enumerable.Range(0, 7).Select(i => Scene.Text(Sign + $"/Content/DayItem(Clone)[{i}]/Image/DayImage/DayText")));
        Scene.Do("click " + Sign + "/SginBtn");
        Assert.StartsWith("签到成功", Tip());
        // The first claim gives 60 money from 0 and marks day 1 with DayDown.
        Assert.True(Gm.wallet.Money == 60 && On(Sign + "/Content/DayItem(Clone)[0]/DayDown"));
        Scene.Do("click " + Sign + "/SginBtn");
        Assert.Equal("今日已签到", Tip());
        Scene.Do("click " + Sign + "/DoubleSignBtn");
        Assert.Equal("今日已签到", Tip());
        // A second claim or a double claim on the same day changes nothing: still 60 money and
        // SignNum 1.
        Assert.Equal((60, 1), (Gm.wallet.Money, PlayerPrefs.GetInt("SignNum")));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void SignInDayAndDateRules()
    {
        // Gives a day of the month from 1 to 28 that is never today: the 5th gives 6, the 28th
        // gives 1, the 31st gives 4.
        int other = DateTime.Now.Day % 28 + 1;
        Scene.Start();
        PlayerPrefs.SetInt("SignNum", 1);
        // Day 1 counts as claimed on another day, so today's claim is open; showRateDay holds the
        // day of the last claim, as the later check shows.
        PlayerPrefs.SetInt("showRateDay", other);
        Scene.Do("click MenuCanvas/Menu/SignButton");
        Scene.Do("click " + Sign + "/Content/DayItem(Clone)[0]");
        Assert.Equal("今日已签到", Tip());
        Scene.Do("click " + Sign + "/Content/DayItem(Clone)[1]");
        // Clicking an unclaimed day selects it, swapping its sprite to GreenGrid.
        Assert.Equal("GreenGrid", Scene.Find(Sign + "/Content/DayItem(Clone)[1]/Image").GetComponent<Image>().sprite.name);
        Scene.Do("click " + Sign + "/DoubleSignBtn");
        Assert.Equal("签到成功\n+<color=#F13D3D>140钻</color>", Tip());
        // The double claim takes money from 0 to 140, moves SignNum to 2 and stores today as the
        // claim day.
        Assert.Equal((140, 2, DateTime.Now.Day), (Gm.wallet.Money, PlayerPrefs.GetInt("SignNum"), PlayerPrefs.GetInt("showRateDay")));
        Scene.Do("click " + Sign + "/BackBtn");

        // A finished week stays shown for the day of its last claim and starts again on another day.
        PlayerPrefs.SetInt("SignNum", 7);
        Scene.Do("click MenuCanvas/Menu/SignButton");
        // With all seven claimed and today stored as the claim day, every item shows DayDown and
        // claiming is refused.
        Assert.Equal(7, Scene.Find(Sign + "/Content").GetComponentsInChildren<Transform>().Count(t => t.name == "DayDown"));
        Scene.Do("click " + Sign + "/SginBtn");
        Assert.Equal("今日已签到", Tip());
        Scene.Do("click " + Sign + "/BackBtn");
        PlayerPrefs.SetInt("showRateDay", other);
        Scene.Do("click MenuCanvas/Menu/SignButton");
        Assert.Equal(0, PlayerPrefs.GetInt("SignNum"));
        Assert.False(On(Sign + "/Content/DayItem(Clone)[0]/DayDown"));
        // Reopening on another day resets SignNum to 0 and clears the marks, and the panel still
        // holds exactly seven direct DayItem children rather than adding more.
        Assert.Equal(7, Scene.Find(Sign + "/Content").transform.Cast<Transform>().Count(t => t.name == "DayItem(Clone)"));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void MusicSwitchIsKeptAfterRestartAndHuaweiSkipLevelIsRefusedUnpaid()
    {
        // The startup log names the huawei channel, and on this first huawei start the
        // SkipLevelPay button is shown.
        var log = Log(() => Scene.Start(channel: "huawei"));
        Assert.Contains("验证支付状态22huawei-0", log);
        Assert.True(On("MenuCanvas/Menu/SkipLevelPay"));
        Scene.Do("call MenuCanvas/Menu/SoundsSetting SoundsSetting.ChangeSettings");
        // ChangeSettings switches the music off: the off icon shows and the on icon hides.
        Assert.True(!On("MenuCanvas/Menu/SoundsSetting/on") && On("MenuCanvas/Menu/SoundsSetting/off"));
        log = Log(() => { Scene.Do("call MenuCanvas/ShowTipPanel/SkipPanel SkipPanel.Enter"); Scene.Do("call MenuCanvas/ShowTipPanel/SkipPanel SkipPanel.SurePay"); });
        Assert.Contains("1元跳关 1: unpaid", log);
        Assert.Contains("store_coin1 1=fail", log);
        // An unpaid skip keeps the panel open and the level at 1.
        Assert.True(On("MenuCanvas/ShowTipPanel/SkipPanel") && Gm.level == 1);
        Scene.Do("call MenuCanvas/ShowTipPanel/SkipPanel SkipPanel.CloseExit");
        Assert.False(On("MenuCanvas/ShowTipPanel/SkipPanel"));
        Assert.Empty(EngineLoop.Exceptions);

        Program.Quit();
        Scene.Start(keepPrefs: true);
        // After the relaunch the music switch and SoundManager both still read off; this start
        // passes no channel, and SkipLevelPay stays hidden.
        Assert.True(!On("MenuCanvas/Menu/SoundsSetting/on") && On("MenuCanvas/Menu/SoundsSetting/off"));
        Assert.False(SoundManager.Instance.MusicisOn);
        Assert.False(On("MenuCanvas/Menu/SkipLevelPay"));
    }

    [Fact]
    public void TreesLineTheBuiltTrackAndThePlaneCoinsAndMusicPointsMove()
    {
        Scene.Start();
        GameData.Instance.currentLevelID = 4;
        Scene.Do("click Canvas/MainPanel/StartBtn");
        // Level 4 is chosen before the start button so the track is built for it; every tree
        // placed along it is a Tree1 or Tree2 clone.
        var trees = Scene.Find("Map/BuildCreater").GetComponent<BuildCreater>().PointList;
        Assert.NotEmpty(trees);
        Assert.All(trees, t => Assert.Contains(t.name, new[] { "Tree1(Clone)", "Tree2(Clone)" }));
        var music = Scene.Find("Map/MusicEff").GetComponent<MusicEff>().PointList;
        Assert.Equal(new Vector3(4, 0, 0), music[1].position - music[0].position);   // a point every radius along each edge
        Assert.Contains(music, p => p.name == "MusicRight(Clone)");
        Scene.Do("wait 4");
        Vector3 cam = Scene.Find("Main Camera").transform.position, plane = Scene.Find("PlaneEnd").transform.position;
        // After 4 s the camera has moved along x, and PlaneEnd sits under it at the camera's x and
        // z with y fixed at -3.
        Assert.True(cam.x != 0 && plane == new Vector3(cam.x, -3, cam.z));
        // The silent spectrum flattens the points near the car; those at the far end are never touched.
        Assert.Contains(music, p => p.localScale.y < 0.01f);
        // The last point still has its full height of 1.
        Assert.Equal(1, music.Last().localScale.y);
        foreach (var line in new[] { "press", "wait 2.5", "release", "wait 3.5" })   // drifts off the straight and drops
            Scene.Do(line);
        Scene.Do("click Canvas/ResultPanel/mainBtn");
        // The list captured before the run is now empty, so the main button clears MusicEff's list
        // in place rather than replacing it.
        Assert.Empty(music);

        Scene.Start();
        Scene.Do("click Canvas/MainPanel/ChallengeBtn");
        Scene.Do("wait 2");
        var coin = EngineLoop.Roots.SelectMany(r => r.GetComponentsInChildren<RotateSelf>()).First().transform;
        float y = coin.eulerAngles.y;
        EngineLoop.Run(1);
        // One second at 2° a step gives 100°; Mathf.Repeat wraps the difference into 0 to 360 so
        // crossing 360° still measures right, and the range allows a step either way.
        Assert.InRange(Mathf.Repeat(coin.eulerAngles.y - y, 360), 98f, 102f); // 2° a physics step
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void TestCarTurnsWithSpaceAndRReloadsTheScene()
    {
        Scene.Start();
        var go = new GameObject("GameCar");
        var body = go.AddComponent<Rigidbody>();
        var car = go.AddComponent<GameCar>();
        (car.m_rigidbody, car.SpeedMax, car.maxSpeedRate, car.speedRate, car.rotateSpeed) = (body, 10, 1, 20, 90);
        Scene.Do("wait 1");
        // After 1 s the car drives at its top speed of 10 along +x without turning.
        Assert.Equal((new Vector3(10, 0, 0), 0f), (body.velocity, go.transform.eulerAngles.y));
        Input.SetKey(KeyCode.Space, true);
        Scene.Do("wait 1.5");
        Input.SetKey(KeyCode.Space, false);
        Assert.Equal(new Vector3(0, 0, -10), body.velocity);
        // Holding Space turns it to a yaw of 90°, and a +90° yaw about y carries the +x velocity
        // to -z.
        Assert.Equal(90f, go.transform.eulerAngles.y, 3);
        var menu = Scene.Find("MenuCanvas");
        Scene.Do("key R");
        // After R the old objects compare equal to null as destroyed objects, and the reloaded
        // scene shows the menu again.
        Assert.True(go == null && menu == null && On("MenuCanvas/Menu"));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void LightningFlashesTheSunAndRestoresItWhenOff()
    {
        Scene.Start();
        var sun = Scene.Find("Directional Light").GetComponent<Light>();
        var storm = Scene.Find("Main Camera/Rain");
        storm.SetActive(true);
        // Steps at most 360 frames, stopping as soon as the sun brightens above 1.01.
        for (int i = 0; i < 6 * 60 && sun.intensity <= 1.01f; i++) EngineLoop.Step();
        Assert.True(sun.intensity > 1.01f);
        storm.SetActive(false);
        Assert.Equal(1f, sun.intensity);
        // Turning the storm off puts the sun back to exactly 1 and removes the lightning timer.
        Assert.False(TimerManager.IsHaveTimer("LightningTimer"));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void VarParamDataAndTableRowHelpers()
    {
        var v = new VarParamData();
        v.SetFloat("speed", 2.5f);
        v.SetInt("lap", 3);
        v.SetColor("tint", Color.red);
        v.SetVector("dir", new Vector4(1, 2, 3, 4));
        // An int stored under a key can also be read back as a float: lap gives 3f and 3.
        Assert.Equal((2.5f, 3f, 3), (v.GetFloat("speed"), v.GetFloat("lap"), v.GetInt("lap")));
        Assert.Equal((Color.red, new Color(1, 2, 3, 4)), (v.GetColor("tint"), v.GetVector("dir")));
        // A missing key gives the type's default: black, 0 and 0.
        Assert.Equal((Color.black, 0f, 0), (v.GetColor("none"), v.GetFloat("none"), v.GetInt("none")));
        v.SetFloat("tint", 1); // one map for all types: the colour is replaced
        // Reading a float back as a colour throws InvalidCastException.
        Assert.Throws<InvalidCastException>(() => v.GetColor("tint"));

        var row = Table<gridData>.Find(7);
        var copy = new gridData();
        copy.CloneValueFrom(row);
        // CloneValueFrom copies every field of row 7 shown here into the new row.
        Assert.Equal((7, 1, 1, 10, 36), (copy.id, copy.resId, copy.dir, copy.width, copy.length));
        // CheckSingleValue gives "name:value " for a field equal to the value and an empty string
        // when none matches; dir is also 1 yet is not named, so not every equal field is listed.
        Assert.Equal(("length:36 ", "resId:1 ", ""), (row.CheckSingleValue(36), row.CheckSingleValue(1), row.CheckSingleValue(99)));
    }
}
