/*
 * Table row for ad reward cars: two candidate levels with their weights, looked up by id.
 */
using System;

/// <summary>
/// 看广告得车（超强补给）：按当前最高车等级（id = maxCarLevel）取行，按权重在两个等级中选一个
/// </summary>
[Serializable]
public class ADCarsData : BaseData
{
    public int id;

    public int random_level_01;

    public int random_weight_01;

    public int random_level_02;

    public int random_weight_02;

    public int UID { get { return id; } }
}
