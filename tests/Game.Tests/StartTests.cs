/*
 * A new player starts with two level-1 cars, 8 coins per second of income and a growing coin
 * count. Dropping one car onto the other merges them into a level-2 car, and after 21 s a box
 * shows. The board and box come back the same after a restart from saved prefs.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void NewPlayerStartsWithBoardIncomeAndBoxesAndKeepsThemAfterRestart()
    {
        Scene.Start();
        Assert.Equal(new[] { 1, 1, 0, 0, 0, 0 }, Scene.Board());
        Assert.Equal("8/s", Scene.Text("Canvas/MainPanel/outputSpeedTxt"));
        Scene.Do("wait 5");
        Assert.NotEqual("0", Scene.Text("Canvas/MainPanel/coinTxt"));

        // Drags the car in slot 0 onto slot 1: two level-1 cars merge into one level-2 car there.
        Scene.Do("drag Canvas/SlotPanel/Slot(Clone)[0]/CarItem(Clone) Canvas/SlotPanel/Slot(Clone)[1]");
        Assert.Equal(new[] { 0, 2, 0, 0, 0, 0 }, Scene.Board());
        Scene.Do("wait 21");
        Assert.Single(SlotPanel.Instance.slotList, s => s.IsDisplayBox());
        Scene.Do("key C");
        Assert.Equal(2, System.Array.FindAll(Scene.Board(), l => l > 0).Length);
        var saved = Scene.Board();
        Assert.Empty(EngineLoop.Exceptions);
        Program.Quit();

        Scene.Start(keepPrefs: true);
        Assert.Equal(saved, Scene.Board());
        Assert.Single(SlotPanel.Instance.slotList, s => s.IsDisplayBox());
    }
}
