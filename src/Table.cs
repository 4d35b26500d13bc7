/*
 * Gives static, lazily loaded access to one JSON config table per row type T. The first use of
 * values or Find reads Resources/Data/<type name>, deserializes it into a list, calls PostProcess
 * on each row and indexes the rows by their UID property. Later calls reuse the same list and row
 * objects.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// 配置表访问：第一次用到时从 Resources/Data/类型名 读入 JSON 数组，每行调用 PostProcess，
/// 之后按 UID 查找。行对象是共享的，调用方拿到的就是表里的那一行。
/// </summary>
public static class Table<T> where T : BaseData
{
    private static Table2<T> table;
    private static Dictionary<int, T> rowsByUid;

    /// <summary>
    /// 全部行，按表里的顺序
    /// </summary>
    public static List<T> values
    {
        get
        {
            Load();
            return table.datas;
        }
    }

    /// <summary>
    /// UID 为 uid 的行，没有时返回 null
    /// </summary>
    public static T Find(int uid)
    {
        Load();
        T row;
        rowsByUid.TryGetValue(uid, out row);
        return row;
    }

    private static void Load()
    {
        if (table != null)
        {
            return;
        }
        var text = Resources.Load<TextAsset>("Data/" + typeof(T).Name).text;
        table = new Table2<T>();
        table.datas = JsonConvert.DeserializeObject<List<T>>(text);
        rowsByUid = new Dictionary<int, T>();
        // 每个行类都有只读属性 UID（如 id、min_time），重复的 UID 以第一行为准
        var uidProperty = typeof(T).GetProperty("UID");
        foreach (var row in table.datas)
        {
            row.PostProcess();
            int uid = (int)uidProperty.GetValue(row, null);
            // A repeated UID is not indexed again, but values still contains every row, duplicates
            // included.
            if (!rowsByUid.ContainsKey(uid))
            {
                rowsByUid.Add(uid, row);
            }
        }
    }
}
