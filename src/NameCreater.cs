using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Loads candidate opponent names, one per line, and a comma-separated list of banned words. The
/// static lists are rebuilt on every Awake.
/// </summary>
public class NameCreater : MonoBehaviour
{
    public TextAsset nameText;//名字

    public TextAsset sensitiveText;//敏感词

    public static List<string> nameList;

    public static List<string> sensitiveList;

    private void Awake()
    {
        nameList = new List<string>();
        sensitiveList = new List<string>();
        
        var names = nameText.text.Split('\n');
        for (int i = 0; i < names.Length; i++)
        {
            if (!string.IsNullOrEmpty(names[i]))
            {
                nameList.Add(names[i]);
            }
        }
        var sentive = sensitiveText.text.Split(',');
        for (int i = 0; i < sentive.Length; i++)
        {
            if (!string.IsNullOrEmpty(sentive[i]))
            {
                sensitiveList.Add(sentive[i]);
            }
        }
    }

    public static string GetPlayerName()
    {
        // An empty stored name is reset to the default, and the default is returned.
        var name = PlayerPrefs.GetString("PlayerName", "高手请改名");
        if (string.IsNullOrEmpty(name))
        {
            name = "高手请改名";
            PlayerPrefs.SetString("PlayerName", "高手请改名");
        }
        return name;
    }

    public static void SetPlayerName(string name)
    {
        PlayerPrefs.SetString("PlayerName", name);        
    }

    /// <summary>
    /// Returns count names: count - randompercent are picked from the file without repeats, and
    /// randompercent are generated as "玩家" plus a number. The file must have at least count -
    /// randompercent names, or indexing fails.
    /// </summary>
    public static List<string> GetName(int count,int randompercent)
    {
        // Removes the player's own name so it cannot be drawn as an opponent.
        nameList.Remove(GetPlayerName());
        var list = new List<string>();
        var total = count - randompercent;
        var ids = new List<int>();
        for (int i = 0; i < nameList.Count; i++)
        {
            ids.Add(i);
        }
        for (int i = 0; i < total; i++)
        {
            var index = UnityEngine.Random.Range(0, ids.Count);
            var num = ids[index];
            list.Add(nameList[num]);
            ids.RemoveAt(index);
        }

        var nums = new List<int>();
        var now = 0;
        // If the player has a generated name, its number is excluded so no opponent gets the same
        // one.
        int.TryParse(GetPlayerName().Replace("玩家", ""), out now);
        for (int i = 0; i < count - total; i++)
        {
            // The upper bound is exclusive for ints, so numbers fall in 10000..99998.
            var num = UnityEngine.Random.Range(10000, 99999);
            while (nums.Contains(num) || now == num)
            {
                num = UnityEngine.Random.Range(10000, 99999);
            }
            nums.Add(num);
            list.Add("玩家" + num);
        }
        return list;
    }

    /// <summary>
    /// Spaces are stripped first, so "a b" matches the banned word "ab". Any substring match
    /// counts.
    /// </summary>
    public static bool CheckInSensitiveList(string name)
    {
        name = name.Replace(" ", "");
        foreach (var sentive in sensitiveList)
        {
            if (name.Contains(sentive) && !string.IsNullOrEmpty(sentive))
            {
                Debug.Log(sentive);
                return true;
            }
        }
        return false;
    }
}
