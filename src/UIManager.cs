/*
 * Finds UI panels under the "Canvas" object by matching a component's class name to a PanelType
 * name, and caches the result for each type.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 界面管理：在 "Canvas" 下（包括未激活的子物体）按类名找面板
/// </summary>
public class UIManager : MonoBehaviour
{
    private static UIManager _instance;

    public static UIManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = GameObject.Find("Scripts").GetComponent<UIManager>();
            }
            return _instance;
        }
    }

    private Dictionary<PanelType, BasePanel> panelDic = new Dictionary<PanelType, BasePanel>();

    /// <summary>
    /// 类名等于 panelType 名字的面板，第一次找到后缓存
    /// </summary>
    public BasePanel GetPanel(PanelType panelType)
    {
        BasePanel panel;
        // The null test also catches a cached panel that has since been destroyed, because Unity's
        // == treats a destroyed object as null.
        if (!panelDic.TryGetValue(panelType, out panel) || panel == null)
        {
            string panelName = panelType.ToString();
            // Passing true includes inactive panels; the first match in hierarchy order wins.
            foreach (var item in GameObject.Find("Canvas").GetComponentsInChildren<BasePanel>(true))
            {
                if (item.GetType().Name == panelName)
                {
                    panel = item;
                    break;
                }
            }
            // When nothing matches, null is cached and returned, and the null check above makes
            // the next call search again.
            panelDic[panelType] = panel;
        }
        return panel;
    }
}
