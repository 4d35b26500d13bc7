/*
 * Loads the car table on first use from a ScriptableObject whose carData rows are comma-separated
 * strings. Each row is parsed into a CarItem and keyed by its ID, and GetCarItemById looks cars up
 * by that ID. The singleton is resolved by finding the object named "Scripts" and reading its
 * SlotManager component.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// 车辆表管理：从 Resources/Data/CheDataAsset 读车表，每行一辆车，按等级查找。
/// </summary>
public class SlotManager : MonoBehaviour
{
    private static SlotManager _instance;

    public static SlotManager Instance
    {
        get
        {
            if (_instance == null)
            {
                // Requires a scene object named "Scripts" that carries this component, because
                // GameObject.Find returns null when no object has that name.
                _instance = GameObject.Find("Scripts").GetComponent<SlotManager>();
            }
            return _instance;
        }
    }

    private Dictionary<int, CarItem> carItems;

    /// <summary>
    /// 等级为 id 的车，没有时返回 null；返回的是共享的表行
    /// </summary>
    public CarItem GetCarItemById(int id)
    {
        // 其他面板的 Awake 可能先于本组件用到车表，所以第一次调用时才读表
        if (carItems == null)
        {
            LoadCarData();
        }
        CarItem item;
        carItems.TryGetValue(id, out item);
        return item;
    }

    /// <summary>
    /// 行格式：ID,SpritePath,car_path,Speed,driftcontrol,desccontrol,OutputGold_second,Buy_Gold,
    /// Add_Gold,buy_diamond,bonusCar_level,newcar_diamond,newcar_addiamond
    /// </summary>
    private void LoadCarData()
    {
        carItems = new Dictionary<int, CarItem>();
        var asset = Resources.Load<CheDataAsset>("Data/CheDataAsset");
        var inv = CultureInfo.InvariantCulture;
        foreach (var row in asset.carData)
        {
            // Fields are read by position, so a row with fewer than 13 comma-separated parts
            // throws IndexOutOfRangeException, and a value containing a comma shifts every later
            // column.
            var f = row.Split(',');
            var item = new CarItem();
            item.ID = int.Parse(f[0]);
            item.SpritePath = f[1];
            item.car_path = f[2];
            // The float and decimal fields use the invariant culture, so "1.5" parses the same
            // under any device locale. The int fields use the current culture.
            item.Speed = float.Parse(f[3], inv);
            item.driftcontrol = float.Parse(f[4], inv);
            item.desccontrol = int.Parse(f[5]);
            item.OutputGold_second = decimal.Parse(f[6], inv);
            item.Buy_Gold = decimal.Parse(f[7], inv);
            item.Add_Gold = float.Parse(f[8], inv);
            item.buy_diamond = int.Parse(f[9]);
            item.bonusCar_level = int.Parse(f[10]);
            item.newcar_diamond = int.Parse(f[11]);
            item.newcar_addiamond = int.Parse(f[12]);
            // Dictionary.Add throws ArgumentException on a repeated ID, so each ID may appear only
            // once in the asset.
            carItems.Add(item.ID, item);
        }
    }
}
