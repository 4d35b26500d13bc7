/*
 * Checks the shipped data: 80 road rows found by UID and none for 81, then car item 50 through a
 * fresh SlotManager. The assembly runs its tests one at a time because they share static engine
 * state such as EngineLoop and the singletons.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class DataTests
{
    [Fact]
    public void ShippedTablesAndCarsLoad()
    {
        Assert.Equal(80, Table<roadData>.values.Count);
        Assert.Equal(3, Table<roadData>.Find(3).UID);
        Assert.Null(Table<roadData>.Find(81));
        EngineLoop.Reset();
        new GameObject("Scripts").AddComponent<SlotManager>();
        Assert.Equal(50, SlotManager.Instance.GetCarItemById(50).ID);
    }
}
