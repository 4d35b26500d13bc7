/*
 * Static helpers for number and distance text, random sampling, component and child lookup, and
 * angle conversion. They hold no state of their own.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 扩展方法
/// </summary>
public static class MyExtension
{
    /// <summary>
    /// 距离文字：1000 米以下 "123m"，以上 "1.23km"
    /// </summary>
    public static string DistanceToString(float distance)
    {
        if (distance < 1000)
        {
            return distance.ToString("f0") + "m";
        }
        // For example, 1500 gives "1.50km".
        return (distance / 1000).ToString("f2") + "km";
    }

    /// <summary>
    /// 大数缩写，digits 位小数：999 → "999"，1500 → "1.50k"，再往上 m、b、t，10^15 起固定 "999.00t"
    /// </summary>
    public static string FormatNum(this decimal num, int digits)
    {
        string format = "f" + digits;
        if (num < 1000m)
        {
            // Below 1000 the digits argument is ignored and the value is rounded, so 12.6 gives
            // "13". Negative values always take this branch.
            return num.ToString("f0");
        }
        if (num < 1000000m)
        {
            // For example, 1500 with digits 2 gives 1.5, which shows as "1.50k".
            return (num / 1000m).ToString(format) + "k";
        }
        if (num < 1000000000m)
        {
            return (num / 1000000m).ToString(format) + "m";
        }
        if (num < 1000000000000m)
        {
            return (num / 1000000000m).ToString(format) + "b";
        }
        if (num < 1000000000000000m)
        {
            return (num / 1000000000000m).ToString(format) + "t";
        }
        // Every value of 10^15 or more gives the same text.
        return 999.ToString(format) + "t";
    }

    /// <summary>
    /// 从 list 里不重复地随机取 count 个（count 超过长度时取全部），顺序随机
    /// </summary>
    public static List<T> GetRandomList<T>(List<T> list, int count)
    {
        // Works on a copy, so the caller's list is unchanged. Removing each picked index prevents
        // picking the same element twice. A count of zero or less returns an empty list.
        var pool = new List<T>(list);
        var result = new List<T>();
        while (result.Count < count && pool.Count > 0)
        {
            // Random.Range with int arguments excludes the maximum, so the index is always valid.
            int index = Random.Range(0, pool.Count);
            result.Add(pool[index]);
            pool.RemoveAt(index);
        }
        return result;
    }

    public static T GetOrAddComponent<T>(this GameObject obj) where T : Component
    {
        T component = obj.GetComponent<T>();
        if (component == null)
        {
            component = obj.AddComponent<T>();
        }
        return component;
    }

    /// <summary>
    /// 按名字找子孙物体（包括未激活的），先找直接子物体再往下，找不到返回 null
    /// </summary>
    public static GameObject FindChild(this GameObject obj, string name)
    {
        Transform parent = obj.transform;
        // A direct child wins over a deeper match. After that, each child's subtree is searched
        // depth-first in child order.
        for (int i = 0; i < parent.childCount; i++)
        {
            if (parent.GetChild(i).name == name)
            {
                return parent.GetChild(i).gameObject;
            }
        }
        for (int i = 0; i < parent.childCount; i++)
        {
            GameObject found = parent.GetChild(i).gameObject.FindChild(name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    /// <summary>
    /// 每个分量换到 -180..180 度
    /// </summary>
    public static Vector3 ClampAngle180(this Vector3 angle)
    {
        return new Vector3(Clamp180(angle.x), Clamp180(angle.y), Clamp180(angle.z));
    }

    private static float Clamp180(float angle)
    {
        // C#'s % keeps the sign of the dividend. So 270 becomes -90, -270 becomes 90, and 540
        // becomes 180, which stays 180.
        angle %= 360;
        if (angle > 180)
        {
            angle -= 360;
        }
        else if (angle < -180)
        {
            angle += 360;
        }
        return angle;
    }

    /// <summary>
    /// 朝向转成欧拉角（0..360），和 Quaternion.LookRotation(dir).eulerAngles 一样：+x 是 y=90，-z 是 y=180
    /// </summary>
    public static Vector3 ForwardToAngle(this Vector3 dir)
    {
        // Atan2(x, z) gives 90 for +x and 180 for -z.
        float yaw = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
        // Negated so that pointing up gives a negative pitch. For example, 45° up ends as 315
        // after wrapping.
        float pitch = -Mathf.Atan2(dir.y, Mathf.Sqrt(dir.x * dir.x + dir.z * dir.z)) * Mathf.Rad2Deg;
        return new Vector3((pitch + 360) % 360, (yaw + 360) % 360, 0);
    }
}
