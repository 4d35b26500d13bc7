/// <summary>
/// 菜单玩法的切刀：点开菜单后开始移动，关卡结束时停下。
/// </summary>
public class Cutter
{
    public bool isMoving;
}
