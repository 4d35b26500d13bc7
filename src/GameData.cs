/*
 * Keeps the player's persistent state in public fields that other code reads and changes, loading
 * it from PlayerPrefs on the first access to Instance and writing it back in SaveData. Money
 * amounts are stored as invariant-culture strings, since PlayerPrefs holds only int, float and
 * string. The merge board is stored as one '-'-joined string. SaveData builds that string from
 * SlotPanel.slotList, and InitSlotPanel reads it back segment by segment to rebuild the slots in
 * the same order. Each save also stamps the current local time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// 玩家存档：创建时从 PlayerPrefs 读入，SaveData() 写回（GameController 每秒存一次）。
/// 挂在 "Scripts" 上，按需查找。
/// </summary>
public class GameData : MonoBehaviour
{
    /// <summary>
    /// Null until Instance is first read. It also compares equal to null again once the component
    /// is destroyed, for example by a scene load.
    /// </summary>
    private static GameData _instance;

    public static GameData Instance
    {
        get
        {
            if (_instance == null)
            {
                // LoadData runs only when the reference is resolved again. While the component
                // lives, in-memory changes are never overwritten by stored values.
                _instance = GameObject.Find("Scripts").GetComponent<GameData>();
                _instance.LoadData();
            }
            return _instance;
        }
    }

    /// <summary>
    /// 新玩家的第一个棋盘：6 个格子，两辆 1 级车（格式见 SaveData）
    /// </summary>
    const string FirstBoard = "c1-c1-0-0-0-0";

    /// <summary>
    /// 金币
    /// </summary>
    public double coinNum;
    /// <summary>
    /// 钻石
    /// </summary>
    public decimal diamondsNum;
    /// <summary>
    /// 另一种货币（新车面板显示）
    /// </summary>
    public decimal currencyNum;
    /// <summary>
    /// 拥有过的最高等级车，从 1 开始
    /// </summary>
    public int maxCarLevel;
    /// <summary>
    /// 当前关卡
    /// </summary>
    public int currentLevelID;
    /// <summary>
    /// 多人模式连胜（正）或连败（负）次数
    /// </summary>
    public int multLevelFinishTimes;
    /// <summary>
    /// 已激活的道具：itemData 每行一个 "0"/"1"，用 '-' 连接
    /// </summary>
    public string activeItem;

    private int _multLevelDifficulty;

    /// <summary>
    /// 多人模式难度 1..5（MapCreater 难度表的键），超出时取边界
    /// </summary>
    public int multLevelDifficulty
    {
        get { return _multLevelDifficulty; }
        // Clamps the value, so 0 becomes 1 and 7 becomes 5. LoadData assigns through this setter,
        // so an out-of-range stored value is corrected on load.
        set { _multLevelDifficulty = Mathf.Clamp(value, 1, 5); }
    }

    /// <summary>
    /// 多人模式的关卡：多人赛道就是当前关卡的赛道
    /// </summary>
    public int currentMultLevelID
    {
        get { return currentLevelID; }
    }

    /// <summary>
    /// 玩家等级，即拥有过的最高车等级
    /// </summary>
    public int currentUserLevel
    {
        get { return maxCarLevel; }
    }

    /// <summary>
    /// 金币产出倍率，就是 BuyCarManager.coinSpeed（道具和加速加成）
    /// </summary>
    public decimal coinSpeed
    {
        // Reads BuyCarManager on every access, so it always reflects the current multiplier.
        get { return (decimal)BuyCarManager.Instance.coinSpeed; }
    }

    /// <summary>
    /// 音效开关，0 = 开
    /// </summary>
    public static int SoundOpen
    {
        // The default of 0 means sound is on for a fresh install.
        get { return PlayerPrefs.GetInt("SoundOpen", 0); }
        set { PlayerPrefs.SetInt("SoundOpen", value); }
    }

    /// <summary>
    /// 音乐开关，0 = 开
    /// </summary>
    public static int MusicOpen
    {
        get { return PlayerPrefs.GetInt("MusicOpen", 0); }
        set { PlayerPrefs.SetInt("MusicOpen", value); }
    }

    private void LoadData()
    {
        // Invariant culture matches the format SaveData writes, so "." decimals parse the same on
        // comma-decimal locales.
        coinNum = double.Parse(PlayerPrefs.GetString("CoinNum", "0"), CultureInfo.InvariantCulture);
        diamondsNum = decimal.Parse(PlayerPrefs.GetString("DiamondsNum", "0"), CultureInfo.InvariantCulture);
        currencyNum = decimal.Parse(PlayerPrefs.GetString("CurrencyNum", "0"), CultureInfo.InvariantCulture);
        // These are the defaults for a new player: a level 1 car, level 1, no streak and
        // difficulty 3.
        maxCarLevel = PlayerPrefs.GetInt("MaxCarLevel", 1);
        currentLevelID = PlayerPrefs.GetInt("CurrentLevelID", 1);
        multLevelFinishTimes = PlayerPrefs.GetInt("MultLevelFinishTimes", 0);
        multLevelDifficulty = PlayerPrefs.GetInt("MultLevelDifficulty", 3);
        // Builds the default with one "0" per itemData row, for example "0-0-0" for three rows. It
        // is used only when no "ActiveItem" key exists. A stored string is taken as it is.
        var zeros = new List<string>();
        foreach (var item in Table<itemData>.values)
        {
            zeros.Add("0");
        }
        activeItem = PlayerPrefs.GetString("ActiveItem", string.Join("-", zeros));
    }

    /// <summary>
    /// 按存档摆出棋盘：每个格子一段，'-' 连接；"0" 空格子，"c等级" 车，"b类型" 宝箱。新玩家用 FirstBoard
    /// </summary>
    public void InitSlotPanel()
    {
        // Every segment creates exactly one slot, in order. With FirstBoard this gives two level 1
        // cars and then four empty slots. "0" and "b…" segments spawn with 0, which is the empty
        // value.
        foreach (var part in PlayerPrefs.GetString("SlotData", FirstBoard).Split('-'))
        {
            SlotPanel.Instance.SpawnNewSlotPro(part[0] == 'c' ? int.Parse(part.Substring(1)) : 0);
            if (part[0] == 'b')
            {
                // Takes the last entry of slotList as the slot that belongs to this box segment.
                SlotPanel.Instance.slotList[SlotPanel.Instance.slotList.Count - 1].AddBox(int.Parse(part.Substring(1)));
            }
        }
        // Set only after every segment has been processed.
        SlotPanel.hasInited = true;
    }

    /// <summary>
    /// 存档，同时记下存档时间（离线收益按它算）
    /// </summary>
    public void SaveData()
    {
        // The "R" format gives a string that parses back to the same double.
        PlayerPrefs.SetString("CoinNum", coinNum.ToString("R", CultureInfo.InvariantCulture));
        PlayerPrefs.SetString("DiamondsNum", diamondsNum.ToString(CultureInfo.InvariantCulture));
        PlayerPrefs.SetString("CurrencyNum", currencyNum.ToString(CultureInfo.InvariantCulture));
        PlayerPrefs.SetInt("MaxCarLevel", maxCarLevel);
        PlayerPrefs.SetInt("CurrentLevelID", currentLevelID);
        PlayerPrefs.SetInt("MultLevelFinishTimes", multLevelFinishTimes);
        PlayerPrefs.SetInt("MultLevelDifficulty", multLevelDifficulty);
        PlayerPrefs.SetString("ActiveItem", activeItem);
        // 棋盘还没摆出来时不覆盖存档里的棋盘
        if (SlotPanel.Instance != null && SlotPanel.Instance.slotList.Count > 0)
        {
            // The order of slotList becomes the order of the segments. The box check comes first
            // because a box slot has no car but is not empty.
            var parts = new List<string>();
            foreach (var slot in SlotPanel.Instance.slotList)
            {
                if (slot.IsDisplayBox())
                {
                    parts.Add("b" + slot.boxType);
                }
                else if (slot.isEmpty())
                {
                    parts.Add("0");
                }
                else
                {
                    parts.Add("c" + slot.GetItemId());
                }
            }
            PlayerPrefs.SetString("SlotData", string.Join("-", parts));
        }
        // Written on every save, so it records the last save rather than the moment the game
        // exited.
        PlayerPrefs.SetString("LastOnlineTime", DateTime.Now.Ticks.ToString());
        // Flushes all the keys set above to disk.
        PlayerPrefs.Save();
    }
}
