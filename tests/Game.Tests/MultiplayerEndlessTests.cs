/*
 * Plays the multiplayer race and the endless challenge through Scene commands, reading the player
 * car, AI cars and map objects directly. The race test replays a fixed timeline of waits, presses
 * and releases, then checks ranks, diamond rewards and the level counter; the rank and difficulty
 * tests call MultiplayerSuccess or start races with seeded counters instead of driving. The
 * endless tests steer with DriveEndless, which rereads the road pieces on each poll, and check
 * segments, weather, pickups and the boost after the countdown. The last test builds map units by
 * hand and checks the road ids and final grid direction against the tables.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class MultiplayerEndlessTests
{
    /// <summary>
    /// Looked up on every access.
    /// </summary>
    static CarController Car => Scene.Find("CarParent").GetComponent<CarController>();
    static EndLessMapCreater Endless => EndLessMapCreater.Instance;
    static string Diamonds => Scene.Text("Canvas/MainPanel/diamondTxt");

    /// <summary>
    /// Collects CarControllerAI from every root object; an empty result means the AI cars are gone.
    /// </summary>
    static CarControllerAI[] AICars => EngineLoop.Roots.Select(r => r.GetComponent<CarControllerAI>()).Where(c => c != null).ToArray();

    /// <summary>Steers the endless road as a player watching it does: presses before each turn down the road (-z),
    /// releases before each turn along it (+x), so the drift (radius speed × carContrl) ends on the middle of the
    /// next stretch; stops steering once done() holds.</summary>
    static void DriveEndless(System.Func<bool> done)
    {
        // Pieces already acted on, so each turn gets exactly one press or release.
        var turned = new HashSet<GameObject>();
        // Steering also ends after 3000 polls or once the car is deactivated by leaving the road.
        for (int polls = 0; !done() && polls < 3000 && Car.gameObject.activeSelf; polls++)
        {
            // EndPoint objects are left out so they never count as a turn.
            var pieces = Endless.mapRoot.SelectMany(u => u.roadObjs).Where(p => p != null && p.GetComponent<EndPoint>() == null).ToList();
            // Compares each piece with the one before it (index i of the skipped list is
            // pieces[i]): in along, along, down, the down piece is the next turn.
            var next = pieces.Skip(1).Where((p, i) => IsDown(p) != IsDown(pieces[i])).FirstOrDefault(p => !turned.Contains(p));
            Vector3 at = next.transform.position, size = next.transform.localScale * 12, pos = Car.transform.position;
            // The lead moves the trigger earlier by the distance the car covers during the drift.
            float lead = Car.curMoveSpeed * (Car.carContrl + 0.025f);
            // A down piece triggers when the car's x reaches its far x edge less the lead; an
            // along piece when z falls to its near z edge plus the lead.
            if (IsDown(next) ? pos.x >= at.x + size.x / 2 - lead : pos.z <= at.z - size.z / 2 + lead)
            {
                turned.Add(next);
                Scene.Do(IsDown(next) ? "press" : "release");
            }
            else Scene.Do("wait 0.02");
        }
    }

    /// <summary>
    /// A piece longer in z than in x runs down the road.
    /// </summary>
    static bool IsDown(GameObject piece) => piece.transform.localScale.z > piece.transform.localScale.x;

    [Fact]
    public void MultiplayerRaceAgainstNamedAIRanksThePlayerAndPaysTheRankRewardTripledByAd()
    {
        Scene.Start();
        Scene.Do("click Canvas/MainPanel/MultiplayerBtn");
        var ai = AICars.Single();   // level 1: one AI car
        Assert.Contains(ai.aiName, NameCreater.nameList);
        Assert.Equal(ai.aiName, ai.name);
        Scene.Do("wait 1.65");   // the countdown: the cars start
        var crown = Car.mapCreater.crownObj;
        Assert.True(crown.activeSelf);
        Assert.Equal(ai.transform.position.x, crown.transform.position.x, 1);   // the AI starts 7 ahead and leads
        // One arrow per AI car, keyed by its transform.
        var tips = Scene.Find("Canvas/GamePanel").GetComponent<GamePanel>().tips;
        var arrow = tips[ai.transform];   // one arrow per AI car, hidden while the car is on screen
        Assert.Single(tips);
        Assert.False(arrow.gameObject.activeSelf);

        // Fixed timings that take the player's car through the turns of this race.
        foreach (var line in new[] { "wait 2.44", "press", "wait 1.98", "release", "wait 2.24", "press", "wait 1.73" })
            Scene.Do(line);
        Assert.True(arrow.gameObject.activeSelf);   // the AI behind, off screen: on the canvas edge, with its distance
        Assert.Equal((ai.transform.position - Car.transform.position).magnitude.ToString("f1") + "m", arrow.GetChild(1).GetComponent<UnityEngine.UI.Text>().text);
        foreach (var line in new[] { "wait 4.23", "release" })
            Scene.Do(line);
        Assert.True(Car.isFinish);
        Assert.Empty(tips);
        // Unity's overloaded == reports the destroyed arrow as null.
        Assert.True(arrow == null);
        var result = Scene.Find("Canvas/MultiResultPanel");
        Assert.True(result.activeSelf);
        Assert.Equal("第 1 名", Scene.Text("Canvas/MultiResultPanel/resultTxt"));   // the AI missed a turn and fell
        Assert.Equal("x5", Scene.Text("Canvas/MultiResultPanel/rewardDiamondTxt"));
        Scene.Do("wait 10");   // brought back onto the road, the AI finishes second
        var rows = result.GetComponent<MultiResultPanel>().rankItems.Where(r => r.gameObject.activeSelf);
        Assert.Equal(new[] { "1 " + GameController.Instance.playName, "2 " + ai.aiName }, rows.Select(r => r.rankTxt.text + " " + r.nameTxt.text));

        Scene.Do("call Canvas/MultiResultPanel MultiResultPanel.PayForReward");   // ×5 answered unpaid: nothing
        Assert.True(result.activeSelf);
        Assert.Equal("0", Diamonds);
        Scene.Do("click Canvas/MultiResultPanel/doubleBtn");
        Scene.Do("wait 1");
        Assert.Equal("15", Diamonds);   // 5 × 3 by ad
        Assert.True(Scene.Find("Canvas/MainPanel").activeSelf);
        Assert.False(Scene.Find("Canvas/GamePanel").activeSelf);
        Assert.Empty(AICars);
        // The win moves the level id from 1 to 2.
        Assert.Equal(2, GameData.Instance.currentLevelID);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void QuitDialogCanBeClosedOrEndsTheRaceAsALoss()
    {
        Scene.Start();
        Scene.Do("click Canvas/MainPanel/MultiplayerBtn");
        Scene.Do("wait 3");
        Scene.Do("click Canvas/GamePanel/multiCloseBtn");
        Scene.Do("wait 0.3");
        // The close button opens a dialog; closing that dialog keeps the race going.
        Assert.True(Scene.Find("Canvas/GamePanel/multiPanelImg").activeSelf);
        Scene.Do("click Canvas/GamePanel/MultiPanelCloseBtn");
        Scene.Do("wait 0.3");
        Assert.False(Scene.Find("Canvas/GamePanel/multiPanelImg").activeSelf);
        Assert.True(Car.gameObject.activeSelf);

        Scene.Do("click Canvas/GamePanel/multiCloseBtn");
        Scene.Do("wait 0.3");
        Scene.Do("click Canvas/GamePanel/MultiPanelOkBtn");
        Scene.Do("wait 0.3");
        Assert.True(Scene.Find("Canvas/MainPanel").activeSelf);
        Assert.False(Scene.Find("Canvas/GamePanel").activeSelf);
        Assert.False(Car.gameObject.activeSelf);
        Assert.Empty(AICars);
        // Confirming ends the race as a loss: FailCount becomes 1 and the level stays 1.
        Assert.Equal(1, PlayerPrefs.GetInt("FailCount", 0));
        Assert.Equal(1, GameData.Instance.currentLevelID);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void RanksPayFiveThreeOneThenNothingAndCountTwoAsWins()
    {
        Scene.Start();
        int diamonds = 0;
        // Each tuple is rank, diamonds paid and the expected streak: two wins count 1, 2, then
        // losses count −1, −2.
        foreach (var (rank, reward, times) in new[] { (1, 5, 1), (2, 3, 2), (3, 1, -1), (4, 0, -2) })
        {
            Scene.Do("click Canvas/MainPanel/MultiplayerBtn");
            GameController.Instance.MultiplayerSuccess(rank);
            Assert.Equal("第 " + rank + " 名", Scene.Text("Canvas/MultiResultPanel/resultTxt"));
            // The double button shows only when the rank pays something.
            Assert.Equal(reward > 0, Scene.Find("Canvas/MultiResultPanel/doubleBtn").activeSelf);
            Assert.Equal(times, GameData.Instance.multLevelFinishTimes);   // a loss after wins starts the count again
            Scene.Do("click Canvas/MultiResultPanel/rewardBtn");
            Scene.Do("wait 1");   // the diamonds fly to the counter
            // The running total goes 5, 8, 9, 9.
            Assert.Equal((diamonds += reward).ToString(), Diamonds);
        }
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void DifficultyStreakRisesAndFallsButStaysWithinOneToFive()
    {
        Scene.Start();
        // Each tuple is streak, difficulty before and after starting: a streak of 2 raises 4 to 5,
        // 5 stays at the cap, −2 lowers 2 to 1, 1 stays at the floor, a streak of 1 leaves 3.
        foreach (var (times, from, to) in new[] { (2, 4, 5), (5, 5, 5), (-2, 2, 1), (-6, 1, 1), (1, 3, 3) })
        {
            GameData.Instance.multLevelFinishTimes = times;
            GameData.Instance.multLevelDifficulty = from;
            Scene.Do("click Canvas/MainPanel/MultiplayerBtn");
            Assert.Equal(to, GameData.Instance.multLevelDifficulty);
            // Quitting through the dialog ends each race before the next one is seeded.
            Scene.Do("click Canvas/GamePanel/multiCloseBtn");
            Scene.Do("click Canvas/GamePanel/MultiPanelOkBtn");
            Scene.Do("wait 0.3");
        }
        GameData.Instance.multLevelFinishTimes = 3;
        GameController.Instance.MultiplayerSuccess(3);   // a loss after a win streak goes back to 3
        Assert.Equal((-1, 3), (GameData.Instance.multLevelFinishTimes, GameData.Instance.multLevelDifficulty));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void EndlessRunAddsRoadPicksUpCoinsChangesWeatherAndCreditsWhenOver()
    {
        Scene.Start();
        Scene.Do("click Canvas/MainPanel/ChallengeBtn");
        // The challenge opens with three road segments.
        Assert.Equal(3, Endless.mapRoot.Count);
        Assert.Equal("0", Diamonds);
        Scene.Do("wait 1.65");
        var units = new HashSet<EndLessMapUnit>();
        var weathers = new HashSet<string>();
        DriveEndless(() =>
        {
            units.UnionWith(Endless.mapRoot);
            weathers.Add(string.Join("", Endless.carChallenge.weatherObjs.Select(w => w.activeSelf ? 1 : 0)));
            // Every unit ever seen is gathered, so seven distinct units means four were added to
            // the first three.
            return units.Count >= 7;   // four end points passed
        });
        Assert.Equal(4, Endless.mapRoot.Count);   // each end point adds one segment and drops the one before
        // Every segment's band stays between 0 and 3.
        Assert.All(Endless.mapRoot, u => Assert.InRange(u.MapIndex, 0, 3));
        Assert.True(weathers.Count > 1);
        decimal coin = Endless.getCoin, diamond = Endless.getDiamond;
        Assert.True(coin > 0 && diamond > 0);
        double coinsBefore = GameData.Instance.coinNum;

        Scene.Do("wait 10");   // no more steering: off the road at the next turn
        Assert.True(Scene.Find("Canvas/MainPanel").activeSelf);
        Assert.False(Scene.Find("Canvas/GamePanel").activeSelf);
        Assert.Equal(diamond.ToString(), Diamonds);
        // Coins rise by at least the collected amount.
        Assert.True(GameData.Instance.coinNum >= coinsBefore + (double)coin);
        Assert.Empty(Endless.mapRoot);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void AReleaseRightAfterTheEndlessCountdownBoostsFromTheRoadsTopSpeedAndBack()
    {
        Scene.Start();
        Scene.Do("click Canvas/MainPanel/ChallengeBtn");
        // The top speed of the first road's data.
        float top = Endless.mapRoot[0].m_roadData.speedmax;
        Scene.Do("wait 1");
        Scene.Do("press");
        Scene.Do("wait 0.7");
        Scene.Do("release");   // within half a second of the start
        Scene.Do("wait 0.3");
        // The boost lifts the limit to 1.5 times that speed and 2.5 seconds later it is back.
        Assert.Equal(top * 1.5f, Car.roadMaxSpeed, 3);
        Scene.Do("wait 2.5");
        Assert.Equal(top, Car.roadMaxSpeed, 3);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void EndlessSegmentPicksARoadOfItsBandThatEndsGoingDown()
    {
        Scene.Start();
        for (int band = 0; band < 4; band++)
        {
            // A bare unit outside any map, given only its band.
            var unit = new GameObject("unit").AddComponent<EndLessMapUnit>();
            unit.MapIndex = band;
            int id = unit.GetRoadByIndex();
            // Each band owns 20 road ids: band 2 picks from 41 to 60.
            Assert.InRange(id, band * 20 + 1, band * 20 + 20);
            var road = Table<roadData>.Find(id);
            // Reads Block1 to Block30 by reflection and keeps the last nonzero one, the road's
            // final grid group.
            int last = Enumerable.Range(1, 30).Select(i => (int)road.GetType().GetProperty("Block" + i).GetValue(road)).Last(b => b != 0);
            // That group's last grid has dir 1.
            Assert.Equal(1, Table<gridgroupData>.Find(last).m_grids.Last().dir);
        }
    }
}
