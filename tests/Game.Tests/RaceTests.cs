/*
 * Drives the race end to end through Scene command lines (clicks, waits, touch presses and
 * releases) and checks prompts, panels, car state, progress, diamonds and saved data. Every test
 * calls Scene.Start, which resets the engine loop and rebuilds the scene from empty prefs, and
 * then asserts that the engine loop recorded no exceptions. The Fall helper and the fixed wait
 * lengths are timed against the countdown and the tracks in use. Changing track data, car speed or
 * countdown length therefore moves the moment each assertion lands on. The track test edits a
 * shared table row and restores it in finally.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class RaceTests
{
    /// <summary>
    /// Looked up again on every access, so it follows the car after a restart or a fresh StartGame.
    /// </summary>
    static CarController Car => GameController.Instance.mapCreater.carRoot.GetComponent<CarController>();

    /// <summary>
    /// Uses activeInHierarchy, so a child of an inactive panel also counts as inactive.
    /// </summary>
    static bool Active(string path) => Scene.Find(path).activeInHierarchy;

    /// <summary>
    /// Strips the trailing percent sign before parsing, e.g. "37%" gives 37; a label with no number
    /// would throw a FormatException.
    /// </summary>
    static int Progress() => int.Parse(Scene.Text("Canvas/GamePanel/grogressTxt").TrimEnd('%'));

    /// <summary>Right after the countdown, holds: the car drifts off the start straight and drops.</summary>
    static void Fall(double lead = 1.7)
    {
        // The default 1.7 s lead outlasts the countdown: in the level 2 test the car is still at
        // its start after 1.5 s and moving by 1.65 s. Fall(0) is for a car that is already moving.
        Scene.Do("wait " + lead);
        Scene.Do("press");
        Scene.Do("wait 2.5");
        Scene.Do("release");
    }

    /// <summary>
    /// The first guided run gets no touch and ends with the car hidden and the play button offered
    /// again. The retry freezes time before each corner until the prompted touch, and the finish
    /// moves on to level 2.
    /// </summary>
    [Fact]
    public void TutorialPromptsRetriesAFallAndItsFinishGoesOnToLevel2()
    {
        Scene.Start();
        Scene.Do("click Canvas/MainPanel/StartBtn");
        Scene.Do("click Canvas/GuidePanel/playBtn");
        Scene.Do("wait 3");
        Scene.Do("click Canvas/GuidePanel/GamePlayBtn");
        Assert.Equal("放开手指向左走", Scene.Text("Canvas/GuidePanel/gameTipTxt"));
        Assert.False(Active("Canvas/GuidePanel/GamePlayBtn"));
        // Ten seconds with no touch is enough for the car to leave the road in the guided run.
        Scene.Do("wait 10");
        Assert.False(Car.gameObject.activeSelf);
        Assert.False(Active("Canvas/GamePanel"));
        Assert.True(Active("Canvas/GuidePanel/GamePlayBtn"));

        // The retry stops before each corner until the prompted touch.
        Scene.Do("click Canvas/GuidePanel/GamePlayBtn");
        // Each tuple gives the seconds to the next corner, the touch that resumes play and the
        // prompt expected while time is frozen.
        foreach (var (wait, touch, prompt) in new[] { (4, "press", "按住屏幕向右走"), (3, "release", "放开手指向左走"), (3, "press", "按住屏幕向右走") })
        {
            Scene.Do("wait " + wait);
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(prompt, Scene.Text("Canvas/GuidePanel/gameTipTxt"));
            // A press goes with the right-hand guide image and a release with the left-hand one.
            Assert.True(Active("Canvas/GuidePanel/" + (touch == "press" ? "guideImageRight" : "guideImageLeft")));
            Scene.Do(touch);
            Assert.Equal(1f, Time.timeScale);
        }
        Scene.Do("wait 6");
        Assert.True(Active("Canvas/ResultPanel"));
        Assert.False(Active("Canvas/GuidePanel"));
        Assert.Equal(2, GameData.Instance.currentLevelID);

        // The last loop step was a press, so the finger is still down; it is released before the
        // result panel is used.
        Scene.Do("release");
        Scene.Do("click Canvas/ResultPanel/rewardBtn");
        // Once level 2 is reached, Start opens the game panel directly and the guide stays hidden.
        Scene.Do("click Canvas/MainPanel/StartBtn");
        Assert.True(Active("Canvas/GamePanel"));
        Assert.False(Active("Canvas/GuidePanel"));
        Assert.Empty(EngineLoop.Exceptions);
    }

    /// <summary>
    /// Level 2 without the guide: a countdown, then five timed touches that each land just before a
    /// corner, then the finish.
    /// </summary>
    [Fact]
    public void Level2CountdownDriftsToTheFinishAndPaysTheLevelsDiamonds()
    {
        Scene.Start();
        GameData.Instance.currentLevelID = 2;
        Scene.Do("click Canvas/MainPanel/StartBtn");
        Assert.Equal("3", Scene.Text("Canvas/GamePanel/TimerTxt"));
        var start = Car.transform.position;
        Scene.Do("wait 1.5");
        // Checked to two decimals: after 1.5 s the countdown still holds the car at its start x.
        Assert.Equal(start.x, Car.transform.position.x, 2);
        Scene.Do("wait 0.15");
        Assert.Equal(CarState.Move, Car.carState);
        Assert.Equal("放开手指向左走", Scene.Text("Canvas/GamePanel/gameTipTxt"));

        int progress = 0;
        // The waits are tuned to the level 2 corner spacing; a change in track or speed makes the
        // drift assertions fail.
        foreach (var (wait, touch, prompt) in new[] { (2.42, "press", "按住屏幕向右走"), (1.96, "release", "放开手指向左走"),
                     (2.22, "press", "按住屏幕向右走"), (1.94, "release", "放开手指向左走"), (2.22, "press", "按住屏幕向右走") })
        {
            var at = Car.transform.position;
            Scene.Do("wait " + wait);
            var moved = Car.transform.position - at;
            // The leg since the last touch: a hold drifts toward -z, a release toward +x.
            Assert.True(touch == "press" ? moved.x > -moved.z : -moved.z > moved.x);
            Assert.Equal(prompt, Scene.Text("Canvas/GamePanel/gameTipTxt"));
            // Progress must rise strictly on every leg, so a leg where the car stops or falls
            // fails here.
            Assert.True(Progress() > progress);
            progress = Progress();
            // The touch is applied after the checks, so the next leg measures the drift it causes.
            Scene.Do(touch);
        }
        Scene.Do("wait 6");
        Assert.True(Active("Canvas/ResultPanel"));
        Assert.Equal("x2", Scene.Text("Canvas/ResultPanel/rewardDiamondTxt"));
        Assert.Equal(3, GameData.Instance.currentLevelID);

        var diamonds = GameData.Instance.diamondsNum;
        // Scene.Start left TJIap.TestPaid false, so the paid reward grants nothing and the panel
        // stays open.
        Scene.Do("call Canvas/ResultPanel ResultPanel.PayForReward");
        Assert.Equal(diamonds, GameData.Instance.diamondsNum);
        Assert.True(Active("Canvas/ResultPanel"));
        Scene.Do("click Canvas/ResultPanel/tripleBtn");
        // The 3x button pays the level's 2 diamonds three times: 2 × 3 = 6, and it closes the
        // panel.
        Assert.Equal(diamonds + 6, GameData.Instance.diamondsNum);
        Assert.False(Active("Canvas/ResultPanel"));
        Assert.Empty(EngineLoop.Exceptions);
    }

    /// <summary>
    /// An ad revive pays diamonds through a flying-icon effect. The interstitial counter only
    /// counts result panels from level 5 on, every second one, and no closer than 45 s apart.
    /// </summary>
    [Fact]
    public void ResultPanelsGateInterstitialsAndIconsFlyToTheCounter()
    {
        Scene.Start();
        int Shown() => PlayerPrefs.GetInt("InsertAbtcount");
        // Waits 3.5 s after the fall so the unanswered continue offer gives way to the result
        // panel, then goes back to the main panel.
        void FailLevel(int level)
        {
            GameData.Instance.currentLevelID = level;
            Scene.Do("click Canvas/MainPanel/StartBtn");
            Fall();
            Scene.Do("wait 3.5");
            Assert.True(Active("Canvas/ResultPanel"));
            Scene.Do("click Canvas/ResultPanel/mainBtn");
        }

        // A revive by ad pays 3 diamonds, flown in as icons that land on the diamond counter.
        GameData.Instance.currentLevelID = 4;
        Scene.Do("click Canvas/MainPanel/StartBtn");
        Fall();
        Scene.Do("click Canvas/GamePanel/continuePanel/ContinueBtn");
        var fx = ((MainPanel)UIManager.Instance.GetPanel(PanelType.MainPanel)).diamondCurrencyEffect;
        // Three diamonds are shown as ten icon children, so the icon count does not match the
        // amount.
        Assert.Equal(10, fx.EffectRoot.childCount);
        Scene.Do("wait 0.3");
        Assert.Equal(fx.targetPos.position, fx.EffectRoot.GetChild(0).position);
        Scene.Do("wait 1.5");
        // 1.8 s after the revive every icon has been removed and the counter shows the 3 diamonds.
        Assert.Equal(0, fx.EffectRoot.childCount);
        Assert.Equal("3", Scene.Text("Canvas/MainPanel/diamondTxt"));
        // Waits out the restart countdown before the second fall, whose result panel at level 4 is
        // not counted.
        Scene.Do("wait 1");
        Fall();
        Scene.Do("wait 3.5");
        Scene.Do("click Canvas/ResultPanel/mainBtn");
        Assert.Equal(0, Shown());   // below level 5

        FailLevel(5);
        Assert.Equal(0, Shown());   // every second result panel
        FailLevel(5);
        // The second level 5 result panel is the first one counted.
        Assert.Equal(1, Shown());
        FailLevel(6);
        // Level 6 follows at once, so the time gap keeps the count at 1.
        Assert.Equal(1, Shown());   // 45 s apart
        Assert.Empty(EngineLoop.Exceptions);
    }

    /// <summary>
    /// Corners are built from the roadData row for the level: their types alternate, each one sits
    /// further along +x and -z, and the inside and outside points are a road width apart on both
    /// axes. The car's finish angle follows the direction of the last block.
    /// </summary>
    [Fact]
    public void CornersAndFinishAngleComeFromTheTrack()
    {
        Scene.Start();
        GameData.Instance.currentLevelID = 2;
        var map = GameController.Instance.mapCreater;
        map.StartGame();
        // The start, then a turn down (-z, type 0) and back along +x (type 1) at each change of direction.
        Assert.Equal(new[] { 1, 0, 1, 0, 1, 0 }, map.roadCornerList.Select(c => c.turnCornerType));
        foreach (var (c, next) in map.roadCornerList.Skip(1).Zip(map.roadCornerList.Skip(2)))
            Assert.True(next.insidePoint.x > c.insidePoint.x && next.insidePoint.z < c.insidePoint.z);
        foreach (var c in map.roadCornerList.Skip(1))
        {
            Assert.Equal(c.roadWidth, Mathf.Abs(c.insidePoint.x - c.outsidePoint.x), 3);
            Assert.Equal(c.roadWidth, Mathf.Abs(c.insidePoint.z - c.outsidePoint.z), 3);
        }
        Assert.Equal(180, Car.finishAngle);

        // Table<roadData>.Find returns a row that StartGame reads, so the edits below change the
        // track in place; finally puts back the values the first assertions ran on, for the tests
        // that follow.
        var road = Table<roadData>.Find(2);
        try
        {
            road.block6 = 0;   // the road now ends along +x
            map.StartGame();
            // With block6 zeroed the track has five corners and ends along +x, so the finish angle
            // drops from 180 to 90.
            Assert.Equal(5, map.roadCornerList.Count);
            Assert.Equal(90, Car.finishAngle);
            (road.block2, road.block3, road.block4, road.block5) = (0, 0, 0, 0);   // one straight, no turn
            map.StartGame();
            // Only the start corner is left once blocks 2 to 5 are zeroed as well.
            Assert.Single(map.roadCornerList);
        }
        finally { (road.block2, road.block3, road.block4, road.block5, road.block6) = (6, 1, 6, 1, 6); }
        Assert.Empty(EngineLoop.Exceptions);
    }

    /// <summary>
    /// At level 5 the challenge lighting turns the directional light black and switches on both
    /// lights on the car.
    /// </summary>
    [Fact]
    public void Level5IsDrivenAtNightWithTheHeadlightsOn()
    {
        Scene.Start();
        GameData.Instance.currentLevelID = 5;
        Scene.Do("click Canvas/MainPanel/StartBtn");
        Scene.Do("wait 1.2");
        var weather = EndLessMapCreater.Instance.carChallenge;
        Assert.Equal(Color.black, weather.dirLight.color);
        Assert.True(weather.light1.gameObject.activeSelf && weather.light2.gameObject.activeSelf);
        Assert.Empty(EngineLoop.Exceptions);
    }

    /// <summary>
    /// With the FuHuoPackage pref set to 1, the first revive uses it and costs nothing. The second
    /// revive comes from an ad and pays 3 diamonds. A third fall goes straight to the failure
    /// panel, while a new run offers the continue again and fails when it is ignored.
    /// </summary>
    [Fact]
    public void AFallIsRevivedByFreePassThenByAdAndEndsTheLevelWhenUsedUpOrDeclined()
    {
        Scene.Start();
        GameData.Instance.currentLevelID = 2;
        PlayerPrefs.SetInt("FuHuoPackage", 1);
        var diamonds = GameData.Instance.diamondsNum;
        Scene.Do("click Canvas/MainPanel/StartBtn");
        Fall();
        Assert.True(Active("Canvas/GamePanel/continuePanel"));
        Scene.Do("click Canvas/GamePanel/continuePanel/ContinueBtn");
        Assert.Equal(0, PlayerPrefs.GetInt("FuHuoPackage"));
        Assert.Equal(diamonds, GameData.Instance.diamondsNum);
        Assert.False(Active("Canvas/GamePanel/continuePanel"));
        // The revived car is active again and placed above the ground (y > 0).
        Assert.True(Car.gameObject.activeSelf && Car.transform.position.y > 0);
        Scene.Do("wait 1.7");
        Assert.True(Progress() > 0);   // the countdown started the car again

        // A lead of 0 is enough because the 1.7 s wait already covered the restart countdown.
        Fall(0);
        Scene.Do("click Canvas/GamePanel/continuePanel/ContinueBtn");
        Assert.Equal(diamonds + 3, GameData.Instance.diamondsNum);
        Assert.Equal(1f, Time.timeScale);
        Scene.Do("wait 1.7");
        Assert.Equal(CarState.Move, Car.carState);

        Fall(0);
        // Both revives are used up, so the continue panel is skipped.
        Assert.False(Active("Canvas/GamePanel/continuePanel"));
        Assert.True(Active("Canvas/ResultPanel/failImg"));

        Scene.Do("click Canvas/ResultPanel/mainBtn");
        Scene.Do("click Canvas/MainPanel/StartBtn");
        Fall();
        Assert.True(Active("Canvas/GamePanel/continuePanel"));
        Scene.Do("wait 3.5");
        Assert.True(Active("Canvas/ResultPanel/failImg"));
        // A failed run leaves the level at 2.
        Assert.Equal(2, GameData.Instance.currentLevelID);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void AFallEndsTheLevelAtOnceOnTheNoAdPackageOrWithAdsOffOutsideAdChannels()
    {
        // Starts level 2 with the given package type and ad switch, optionally tagged as an ad
        // channel, makes the car fall and reports whether the continue offer appeared. Exactly one
        // of the continue panel and the result panel must be showing.
        bool ContinueOffered(PackageType package, bool adOpen, bool channel)
        {
            Scene.Start();
            GameData.Instance.currentLevelID = 2;
            var wasOpen = TJCfg.adOpen;
            (GameController.Instance.packageType, TJCfg.adOpen) = (package, adOpen);
            if (channel) TJAds.tags.Add(TJAds.Tag.channel);
            try
            {
                Scene.Do("click Canvas/MainPanel/StartBtn");
                Fall();
                Assert.NotEqual(Active("Canvas/GamePanel/continuePanel"), Active("Canvas/ResultPanel"));
                return Active("Canvas/GamePanel/continuePanel");
            }
            finally { (TJCfg.adOpen, TJAds.tags) = (wasOpen, new System.Collections.Generic.List<TJAds.Tag>()); }
        }
        Assert.False(ContinueOffered(PackageType.NoAd, true, false));
        Assert.False(ContinueOffered(PackageType.Original, false, false));
        // The channel tag brings back the continue offer even with ads switched off.
        Assert.True(ContinueOffered(PackageType.Original, false, true));
        Assert.Empty(EngineLoop.Exceptions);
    }
}
