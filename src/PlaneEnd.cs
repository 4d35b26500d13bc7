using UnityEngine;

/// <summary>
/// 赛道下方的死亡平面：赛车碰到它就算掉出赛道（见 CarController 与 CarControllerAI 的 OnCollisionEnter）。
/// 只作标记，不放在 "Road" 层。
/// </summary>
public class PlaneEnd : MonoBehaviour
{
}
