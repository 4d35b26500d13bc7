using UnityEngine;

/// <summary>
/// 面板基类：UIManager 按类名找到的都是它的子类
/// </summary>
public class BasePanel : MonoBehaviour
{
    /// <summary>
    /// 打开面板
    /// </summary>
    public virtual void OnEnter()
    {
        gameObject.SetActive(true);
    }

    /// <summary>
    /// 关闭面板
    /// </summary>
    public virtual void OnExit()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// 金币变化时（event_updatecoin）对打开着的面板调用，显示金币的面板重写它
    /// </summary>
    public virtual void UpdateCoin(double coin)
    {
    }
}
