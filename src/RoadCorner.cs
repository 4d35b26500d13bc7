using UnityEngine;

/// <summary>
/// 赛道的一个弯道，MapCreater 在每次换方向处记下一个（表头的起点也算一个）。
/// turnCornerType 0：从 +x 转向 -z（按住漂移），1：从 -z 转回 +x（松开漂移）；
/// insidePoint / outsidePoint 是弯道内外两侧的角点，出弯那段路就在两点之间。
/// </summary>
public class RoadCorner
{
    /// <summary>是否是连接块（Connect / Connect_r）处的弯</summary>
    public bool isSlope;
    public Vector3 insidePoint;
    public Vector3 outsidePoint;
    public float roadWidth;
    public int turnCornerType;
    public bool isAddSpeedPot;
}
