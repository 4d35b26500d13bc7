/*
 * Drives the game scene through Scene's text commands (drag, click, call, key, wait), then checks
 * the board, on-screen texts and game state after each step. Slot and item paths are joined with
 * an index, so Drag and Merge move a car by slot number. Restart quits, rewrites PlayerPrefs and
 * starts again with the prefs kept, so a test can seed a saved board, top level, diamonds or last
 * online time and watch what happens at launch. Several tests call BuyCarManager directly after
 * setting GameData or GameController fields, and the random rules are checked by sampling a method
 * 1000 times against a range.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The main screen and the merge board, then the rules they rest on.</summary>
public class MergeBoardTests
{
    /// <summary>
    /// Callers append "[n]" to pick one clone; the index matches Scene.Board(), so Merge(0, 1)
    /// leaves its level 2 car at Board()[1].
    /// </summary>
    const string Slots = "Canvas/SlotPanel/Slot(Clone)", Items = "Canvas/SelectCarPanel/content/SelectItem(Clone)";
    const string Crit = "Canvas/CritMechinePanel/panelBg/panel/";

    /// <summary>
    /// The target is any scene path, so the same helper merges or moves onto a slot and also drops
    /// onto trashObj.
    /// </summary>
    static void Drag(int from, string to) => Scene.Do($"drag {Slots}[{from}]/CarItem(Clone) {to}");
    static void Merge(int from, int to) => Drag(from, $"{Slots}[{to}]");
    static string MainText(string text) => Scene.Text("Canvas/MainPanel/" + text);
    static string Tip() => Scene.Text("Canvas/TipManager/tipTxt");
    /// <summary>
    /// The tick count of a moment that many seconds ago, as a string, which is how LastOnlineTime
    /// is seeded; Away(3600) puts the last visit an hour back.
    /// </summary>
    static string Away(int seconds) => DateTime.Now.AddSeconds(-seconds).Ticks.ToString();
    /// <summary>
    /// Box types in slotList order; a sum of 0 is asserted once every box has been opened.
    /// </summary>
    static int[] Boxes() => SlotPanel.Instance.slotList.Select(s => s.boxType).ToArray();

    /// <summary>Quits as the player does (saving), changes saved values, and starts again from the saved file.</summary>
    static void Restart(string channel = "default", params (string key, object value)[] prefs)
    {
        // Quitting comes first so the save made on quitting cannot overwrite the values written
        // below.
        Program.Quit();
        foreach (var (key, value) in prefs)
            if (value is int i) PlayerPrefs.SetInt(key, i); else PlayerPrefs.SetString(key, (string)value);
        // Flushes the values before Scene.Start reads them back with keepPrefs.
        PlayerPrefs.Save();
        Scene.Start(keepPrefs: true, channel: channel);
    }

    [Fact]
    public void LaunchPassesTheGateAndGivesBoardVipDiamondsAndOfflineReward()
    {
        Scene.Start();
        // The gate stays up until hasRead is clicked: the first call leaves FirstStart active, the
        // same call after the click hides it.
        Scene.Do("call Canvas/FirstStart FirstStart.FirstStartGame");
        Assert.True(Scene.Find("Canvas/FirstStart").activeSelf);
        Scene.Do("click Canvas/FirstStart/hasRead");
        Scene.Do("call Canvas/FirstStart FirstStart.FirstStartGame");
        Assert.False(Scene.Find("Canvas/FirstStart").activeSelf);
        // A fresh game starts with no coins and no diamonds and earns 8 coins a second.
        Assert.Equal(("0", "0", "8/s"), (MainText("coinTxt"), MainText("diamondTxt"), MainText("outputSpeedTxt")));
        Merge(0, 1);
        Scene.Do("click Canvas/NewCarPanel/rewardBtn");

        // The second launch, on the huawei channel with the super package flag set and an hour
        // away, keeps the merged board and offers 11.52k coins.
        Restart("huawei", ("IsHaveSuperPackage", 1), ("LastOnlineTime", Away(3600)));
        Assert.False(Scene.Find("Canvas/FirstStart").activeSelf);
        Assert.Equal(new[] { 0, 2, 0, 0, 0, 0 }, Scene.Board());
        Assert.Equal("52", MainText("diamondTxt"));
        Assert.Equal("11.52k", Scene.Text("Canvas/OfflineRewardPanel/rewardText"));
        var coins = GameData.Instance.coinNum;
        Scene.Do("click Canvas/OfflineRewardPanel/rewardBtn");
        // 11.52k reads as 11520 coins; the range allows up to 9 more between the read and the
        // click.
        Assert.InRange(GameData.Instance.coinNum - coins, 11520, 11529);

        Restart("oppo", ("LastOnlineTime", Away(3600)));
        Assert.Equal("52", MainText("diamondTxt"));
        coins = GameData.Instance.coinNum;
        // The double button pays twice the offered amount: 2 × 11520 = 23040.
        Scene.Do("click Canvas/OfflineRewardPanel/doubleBtn");
        Assert.InRange(GameData.Instance.coinNum - coins, 23040, 23059);
        Scene.Do("wait 0.5");
        Assert.False(Scene.Find("Canvas/OfflineRewardPanel").activeSelf);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void MergeLevelsUpWithNewCarRewardCritJumpMoveAndTrash()
    {
        Scene.Start();
        // The two starting cars in slots 0 and 1 join into one level 2 car in slot 1.
        Merge(0, 1);
        Assert.Equal(new[] { 0, 2, 0, 0, 0, 0 }, Scene.Board());
        Assert.Equal("Lv.2", Scene.Text("Canvas/NewCarPanel/CarNameTxt"));
        // Reaching level 2 unlocks the second carousel item while the third stays locked.
        Assert.False(Scene.Find(Items + "[1]/lockObj").activeSelf);
        Assert.True(Scene.Find(Items + "[2]/lockObj").activeSelf);
        Scene.Do("click Canvas/NewCarPanel/rewardBtn");
        Assert.Equal("2", MainText("diamondTxt"));

        // Dragging onto an empty slot moves the car rather than merging it.
        Drag(1, Slots + "[4]");
        Assert.Equal(new[] { 0, 0, 0, 0, 2, 0 }, Scene.Board());
        for (int i = 0; i < 3; i++) Scene.Do("key C");
        Scene.Do("call Canvas/CritMechinePanel CritMechinePanel.OnEnter");
        Scene.Do("click " + Crit + "videoBtn");
        // The video button fills Slot.goldNum with 20, the count later shown as critTxt.
        Assert.Equal(20, Slot.goldNum);
        // The seeded rolls: the first merge of two level 2 cars is plain, the second jumps to level 4.
        for (int level = 3; level <= 4; level++)
        {
            var board = Scene.Board();
            // The first and last slot holding level 2 are distinct whenever two such cars exist,
            // so each pass joins a real pair.
            Merge(Array.IndexOf(board, 2), Array.LastIndexOf(board, 2));
            Assert.Contains(level, Scene.Board());
            Assert.Equal("Lv." + level, Scene.Text("Canvas/NewCarPanel/CarNameTxt"));
        }
        Assert.True(Scene.Find("Canvas/CritPanel/panelBg").activeSelf);
        Assert.Equal(("Lv3", "Lv4"), (Scene.Text("Canvas/CritPanel/panelBg/panel/nowTxt"), Scene.Text("Canvas/CritPanel/panelBg/panel/targetTxt")));
        // The count fell from 20 to 18 over the two merges.
        Assert.Equal("18", MainText("critTxt"));
        Scene.Do("click Canvas/CritPanel/panelBg/panel/GetBtn");

        // Dropping on trashObj removes the car from the board.
        Drag(Array.IndexOf(Scene.Board(), 4), "Canvas/SlotPanel/trashObj");
        Assert.DoesNotContain(4, Scene.Board());
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void BoxesDropOnTimeOpenToCarsAndKeysAddSlotsCarsAndBoxes()
    {
        Scene.Start(channel: "huawei");
        Scene.Do("wait 21");
        // After 21 seconds no box has dropped yet.
        Assert.Equal(0, Boxes().Sum());
        Merge(0, 1);
        for (int i = 0; i < 6; i++) Scene.Do("key K");
        // Each K press added a slot: six presses take the board from 6 to 12.
        Assert.Equal(12, Scene.Board().Length);
        Scene.Do("wait 170");
        Assert.Equal(8, Boxes().Count(b => b == 1));
        // Exactly one slot holds a type 5 box.
        Assert.Single(Boxes(), 5);
        Scene.Do("key B");
        Scene.Do("click Canvas/MainPanel/FreeCarBtn");
        Scene.Do("wait 0.3");
        // 0.3 seconds after the free car button, 11 slots hold boxes and freeCarCount is 2.
        Assert.Equal((11, 2), (Boxes().Count(b => b > 0), GameController.Instance.freeCarCount));
        for (int i = 0; i < 12; i++)
            if (Boxes()[i] > 0) Scene.Do($"click {Slots}[{i}]/Box(Clone)");
        // Opening every box leaves 12 cars and no boxes.
        Assert.Equal((0, 12), (Boxes().Sum(), Scene.Board().Count(l => l > 0)));
        for (int i = 0; i < 12; i++)
            if (Scene.Board()[i] == 1) Drag(i, "Canvas/SlotPanel/trashObj");
        Scene.Do("wait 0.3");
        // After trashing the level 1 cars, two type 1 boxes appear and freeCarCount drops to 0.
        Assert.Equal((2, 0), (Boxes().Sum(), GameController.Instance.freeCarCount));
        Scene.Do("wait 110");
        // After 110 more seconds some box is of type 6 or higher.
        Assert.Contains(Boxes(), b => b >= 6);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void IncomeBuysCarsAtRisingPricesWithItemsAndHintsWhenIdle()
    {
        Scene.Start();
        Scene.Do("wait 5");
        // Five idle seconds bring up the guide hand; a press and release hide it.
        Assert.True(Scene.Find("Canvas/GuideCompos/composHand").activeSelf);
        Scene.Do("press");
        Scene.Do("release");
        Assert.False(Scene.Find("Canvas/GuideCompos/composHand").activeSelf);
        Scene.Do("click Canvas/MainPanel/QuickBuyBtn");
        Assert.Equal("金币不足", Tip());
        Scene.Do("wait 8");
        // 13 seconds at 8/s give 104 coins, and the first level 1 car costs 100.
        Assert.Equal(("104", "Lv.1 100"), (MainText("coinTxt"), MainText("quickBuyPriceTxt")));
        Scene.Do("click Canvas/MainPanel/QuickBuyBtn");
        // Buying leaves 104 − 100 = 4 coins, raises income to 12/s and the next price by 8% to
        // 108.
        Assert.Equal(("4", "12/s", "Lv.1 108"), (MainText("coinTxt"), MainText("outputSpeedTxt"), MainText("quickBuyPriceTxt")));
        for (int i = 0; i < 3; i++) Scene.Do("key C");
        Scene.Do("click Canvas/MainPanel/QuickBuyBtn");
        // With the board full, buying shows the no-free-slot tip instead of spending.
        Assert.Equal("没有多余空位", Tip());

        Restart(prefs: ("ActiveItem", "0-1-0-0-1-0"));
        // The seeded item string lifts income to 48/s, and 86 is 108 less a fifth, rounded down.
        Assert.Equal(("48/s", "Lv.1 86"), (MainText("outputSpeedTxt"), MainText("quickBuyPriceTxt")));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void CritMachineSellsTheBoosterForDiamondsOrAnAd()
    {
        Scene.Start();
        Scene.Do("call Canvas/CritMechinePanel CritMechinePanel.OnEnter");
        // The booster costs 10 diamonds.
        Assert.Equal("10", Scene.Text(Crit + "diamondTxt"));
        Scene.Do("click " + Crit + "BuyBtn");
        // With no diamonds, buying shows the not-enough-diamonds tip and goldNum stays 0.
        Assert.Equal(("钻石不足", 0), (Tip(), Slot.goldNum));
        Scene.Do("click " + Crit + "videoBtn");
        Scene.Do("wait 0.3");
        // The ad route grants 20 and closes the panel after 0.3 seconds.
        Assert.Equal(("20", false), (MainText("critTxt"), Scene.Find("Canvas/CritMechinePanel/panelBg").activeSelf));

        // DiamondsNum is stored as a string pref.
        Restart(prefs: ("DiamondsNum", "15"));
        Scene.Do("call Canvas/CritMechinePanel CritMechinePanel.OnEnter");
        Scene.Do("click " + Crit + "BuyBtn");
        // Buying spends 10 of the 15 diamonds, leaves 5, and shows critObj.
        Assert.Equal(("5", "20", true), (MainText("diamondTxt"), MainText("critTxt"), Scene.Find("Canvas/MainPanel/critObj").activeSelf));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void SelectCarSnapsTheCarouselRefusesLockedCarsAndSelectsAnOwnedOne()
    {
        Scene.Start();
        Merge(0, 1);
        Scene.Do("click Canvas/NewCarPanel/rewardBtn");
        Scene.Do("call Canvas/SelectCarPanel SelectCarPanel.OnEnter");
        // Dragging item 2 onto item 0's place snaps the carousel to Lv.3.
        Scene.Do($"drag {Items}[2] {Items}[0]");
        Scene.Do("wait 0.3");
        Assert.Equal("Lv.3", Scene.Text("Canvas/SelectCarPanel/carLeveTxt"));
        Scene.Do("click Canvas/SelectCarPanel/selectBtn");
        // Lv.3 is still locked, so selecting it leaves currentCarId at 1.
        Assert.Equal(1, GameController.Instance.currentCarId);
        Scene.Do($"drag {Items}[0] {Items}[1]");
        Scene.Do("wait 0.3");
        Assert.Equal("Lv.2", Scene.Text("Canvas/SelectCarPanel/carLeveTxt"));
        Scene.Do("click Canvas/SelectCarPanel/selectBtn");
        // Lv.2, owned since the merge, is selected and its car_02 model is spawned under
        // CarParent.
        Assert.Equal(2, GameController.Instance.currentCarId);
        Assert.Equal("car_02(Clone)", Scene.Find("CarParent").transform.GetChild(0).name);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void MergeJoinsOnlyTwoCarsOfOneLevelBelowFiftyAndFreeLevelUpRollsByGap()
    {
        Scene.Start();
        // In SlotData, "c" entries are cars of that level and "b" entries boxes (a box slot reads
        // 0 on the board).
        Restart(prefs: new (string, object)[] { ("SlotData", "c50-c50-c1-c2-b1-c1"), ("MaxCarLevel", 50) });
        Merge(0, 1);
        Merge(2, 3);
        Merge(2, 4);
        // None of the three merged: two level 50 cars, levels 1 and 2, and a car dropped on a box.
        Assert.Equal(new[] { 50, 50, 1, 2, 0, 1 }, Scene.Board());
        Merge(2, 5);
        // The two level 1 cars join into level 2 in slot 5 and slot 2 empties.
        Assert.Equal(new[] { 50, 50, 0, 2, 0, 2 }, Scene.Board());
        // With MaxCarLevel at 50, a level 2 car brings no new car panel.
        Assert.False(Scene.Find("Canvas/NewCarPanel").activeSelf);

        GameData.Instance.maxCarLevel = 10;
        var buy = BuyCarManager.Instance;
        Assert.Equal(7, buy.GetFreeLevelUp());
        // At top level 10 the free level-up rolls only for level 7 here; levels 1 and 8 return -1.
        Assert.Equal((-1, -1), (buy.CheckUpgradeCar(1), buy.CheckUpgradeCar(8)));
        // Level 7 upgrades in about 30% of 1000 rolls, level 2 in about 5%.
        Assert.InRange(Enumerable.Range(0, 1000).Count(_ => buy.CheckUpgradeCar(7) == 1), 250, 350);
        Assert.InRange(Enumerable.Range(0, 1000).Count(_ => buy.CheckUpgradeCar(2) == 1), 20, 80);
    }

    [Fact]
    public void BuyStatesAndCoinPricesFollowTheTopLevelChannelItemsAndPurchases()
    {
        Scene.Start(channel: "huawei");
        var buy = BuyCarManager.Instance;
        GameData.Instance.maxCarLevel = 10;
        var states = Enumerable.Range(0, 15).Select(l => buy.GetCanBuyState(l).ToString());
        // At top level 10: levels 0 and 14 are locked, 1–7 cost coins, 8–10 diamonds, 11–13 are
        // paid states.
        Assert.Equal("locked coin coin coin coin coin coin coin diamon diamon diamon pay pay_4 pay_6 locked", string.Join(" ", states));
        // The bonus car (level 7 at top level 10): coins in the Original package, else by ad where ads are open or on ad channels.
        GameController.Instance.packageType = PackageType.XS;
        var bonus = buy.GetCanBuyState(7).ToString();
        TJCfg.adOpen = false;
        bonus += " " + buy.GetCanBuyState(7);
        TJApp.channel = "oppo";
        bonus += " " + buy.GetCanBuyState(7);
        // The ad switch is set back, while the channel stays oppo for the rest of the test.
        TJCfg.adOpen = true;
        Assert.Equal("ad coin ad", bonus);
        GameData.Instance.maxCarLevel = 5;
        // At top level 5, level 2 is already locked and level 1 still costs coins.
        Assert.Equal((BuyCarManager.CanBuyState.coin, BuyCarManager.CanBuyState.locked), (buy.GetCanBuyState(1), buy.GetCanBuyState(2)));

        GameData.Instance.maxCarLevel = 10;
        GameController.Instance.packageType = PackageType.Original;
        Assert.Equal((100d, 22), (buy.getCarCoinPrice(1), buy.getCarDiamondPrice(4)));
        // The quick buy offers level 7 until one has been bought, then level 6.
        Assert.Equal(7, buy.GetQuickCarID());
        PlayerPrefs.SetInt("CarBuyCount7", 1);
        Assert.Equal(6, buy.GetQuickCarID());
        PlayerPrefs.SetInt("CarBuyCount1", 2);
        buy.discount = 0.2f;
        // Two level 1 purchases and a 0.2 discount: 100 × 1.08² × 0.8 = 93.312.
        Assert.Equal(93.312, buy.getCarCoinPrice(1), 3);
    }

    [Fact]
    public void BoxesGiveCarsByTheirOddsAndPacksBelowTheTopLevel()
    {
        Scene.Start();
        Restart(prefs: new (string, object)[] { ("SlotData", "b6-b7-b8-b9-b5-b1"), ("MaxCarLevel", 10) });
        for (int i = 0; i < 6; i++) Scene.Do($"click {Slots}[{i}]/Box(Clone)");
        var board = Scene.Board();
        // Boxes of types 6 to 9 give cars of the same level.
        Assert.Equal(new[] { 6, 7, 8, 9 }, board.Take(4));
        // The type 5 box gives level 6 or 7 and the type 1 box level 5 or 6 with the top level at
        // 10.
        Assert.Contains(board[4], new[] { 6, 7 });
        Assert.Contains(board[5], new[] { 5, 6 });

        GameData.Instance.maxCarLevel = 6;
        var buy = BuyCarManager.Instance;
        var free = Enumerable.Range(0, 1000).Select(_ => buy.GetFreeCarID()).ToList();
        var ad = Enumerable.Range(0, 1000).Select(_ => buy.GetADCarID()).ToList();
        // With the top level at 6, free cars are always level 1 or 2 and ad cars level 2 or 3.
        Assert.Equal((1000, 1000), (free.Count(l => l == 1 || l == 2), ad.Count(l => l == 2 || l == 3)));
        // About 71% of free cars are level 1 and about 61% of ad cars level 2.
        Assert.InRange(free.Count(l => l == 1), 660, 760);
        Assert.InRange(ad.Count(l => l == 2), 560, 660);
    }

    [Fact]
    public void OfflineRewardTakesTheRowOfTheTimeAwayCappedAtTheLast()
    {
        Scene.Start();
        Restart(prefs: ("LastOnlineTime", Away(30)));
        // Thirty seconds away is too short for any offline reward.
        Assert.False(Scene.Find("Canvas/OfflineRewardPanel").activeSelf);
        Restart(prefs: ("LastOnlineTime", Away(7200)));
        Assert.Equal("17.28k", Scene.Text("Canvas/OfflineRewardPanel/rewardText"));
        Restart(prefs: ("LastOnlineTime", Away(3 * 86400)));
        // Two hours pay 17.28k; three days pay 138.24k, the last row.
        Assert.Equal("138.24k", Scene.Text("Canvas/OfflineRewardPanel/rewardText"));
    }
}
