using System;

/// <summary>
/// 车辆配置：一行车表（CheDataAsset.carData 的一行，逗号分隔，字段顺序同下）。
/// </summary>
[Serializable]
public class CarItem
{
    /// <summary>
    /// 车的等级，1..50
    /// </summary>
    public int ID;
    /// <summary>
    /// 车图片（Resources 路径）
    /// </summary>
    public string SpritePath;
    /// <summary>
    /// 车模型目录名，模型在 Cars/car_path/car_path
    /// </summary>
    public string car_path;
    /// <summary>
    /// 多人与无尽模式的最高速度
    /// </summary>
    public float Speed;
    public float driftcontrol;
    /// <summary>
    /// 显示的操控加成
    /// </summary>
    public int desccontrol;
    /// <summary>
    /// 每秒产出金币
    /// </summary>
    public decimal OutputGold_second;
    /// <summary>
    /// 金币购买基础价格
    /// </summary>
    public decimal Buy_Gold;
    /// <summary>
    /// 每购买一次价格乘以此值
    /// </summary>
    public float Add_Gold;
    /// <summary>
    /// 钻石购买价格
    /// </summary>
    public int buy_diamond;
    /// <summary>
    /// 当此车为最高等级时，可看视频购买的高福利车等级（0 为没有）
    /// </summary>
    public int bonusCar_level;
    /// <summary>
    /// 新车奖励钻石（7级以下）
    /// </summary>
    public int newcar_diamond;
    /// <summary>
    /// 新车看视频奖励钻石（7级及以上，领取时翻倍）
    /// </summary>
    public int newcar_addiamond;
}
