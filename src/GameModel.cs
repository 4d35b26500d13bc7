/// <summary>
/// 游戏模式
/// </summary>
public enum GameModel
{
    /// <summary>
    /// 闯关（普通模式）
    /// </summary>
    normal,
    /// <summary>
    /// 多人模式
    /// </summary>
    Multiplayer,
    /// <summary>
    /// 无尽挑战
    /// </summary>
    Infinite,
    /// <summary>
    /// 关卡，即普通模式的另一个名字
    /// </summary>
    GuanKa = normal,
}
