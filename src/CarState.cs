/// <summary>
/// 赛车状态
/// </summary>
public enum CarState
{
    Invalid,
    Move,
    DriftLeft,
    DriftRight,
    Fly,
    Die,
    Finish,
}
