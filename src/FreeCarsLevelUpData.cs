using System;

/// <summary>
/// 合成后免费升级：id 为可用金币购买的最高等级与合成结果的等级差（0..5），
/// freelevelup_chance 为权重（占全部行权重之和的比例），plus_level 为额外提升的等级。
/// </summary>
[Serializable]
public class FreeCarsLevelUpData : BaseData
{
    public int id;

    public int freelevelup_chance;

    public int plus_level;

    public int UID { get { return id; } }
}
