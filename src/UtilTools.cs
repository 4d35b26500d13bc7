/*
 * Holds two static helpers: one formats a count of seconds as an optional day count plus hh:mm:ss,
 * and one sets a layer on a GameObject and all its descendants.
 */
using UnityEngine;

/// <summary>
/// 通用工具
/// </summary>
public static class UtilTools
{
    /// <summary>
    /// 秒数转成 "d天hh:mm:ss"，不足一天时 "hh:mm:ss"；负数按 0 算。例：90061 → "1天01:01:01"
    /// </summary>
    public static string TimeFormatWitDay(long seconds)
    {
        if (seconds < 0)
        {
            seconds = 0;
        }
        long days = seconds / 86400;
        // For 90061: 90061 % 86400 = 3661, / 3600 = 1 hour; 90061 % 3600 = 61, / 60 = 1 minute;
        // 90061 % 60 = 1 second.
        string time = string.Format("{0:D2}:{1:D2}:{2:D2}", seconds % 86400 / 3600, seconds % 3600 / 60, seconds % 60);
        return days > 0 ? days + "天" + time : time;
    }

    /// <summary>
    /// 把物体和它所有子物体设到 layer 层
    /// </summary>
    public static void SetLayer(GameObject obj, int layer)
    {
        obj.layer = layer;
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            // The recursion reaches every descendant, one call per level of the hierarchy.
            SetLayer(obj.transform.GetChild(i).gameObject, layer);
        }
    }
}
