/*
 * Loads a newline-separated name list and a comma-separated sensitive-word list from text assets
 * into static lists during Awake, so Awake must run before any static method here is called. The
 * player's own name is kept in PlayerPrefs under "PlayerName", with a fixed default. GetName mixes
 * names drawn from the file with generated ones and keeps both clear of the player's own name.
 * CheckInSensitiveList tests a candidate name against the loaded words.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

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
            // Blank pieces, such as the one after a trailing newline or between two adjacent
            // separators, are skipped.
            if (!string.IsNullOrEmpty(names[i]))
            {
                nameList.Add(names[i]);
            }
        }
        var words = sensitiveText.text.Split(',');
        for (int i = 0; i < words.Length; i++)
        {
            if (!string.IsNullOrEmpty(words[i]))
            {
                sensitiveList.Add(words[i]);
            }
        }
    }

    public static string GetPlayerName()
    {
        // An empty stored name is reset to the default, and the default is returned.
        var playerName = PlayerPrefs.GetString("PlayerName", "高手请改名");
        if (string.IsNullOrEmpty(playerName))
        {
            playerName = "高手请改名";
            PlayerPrefs.SetString("PlayerName", "高手请改名");
        }
        return playerName;
    }

    public static void SetPlayerName(string playerName)
    {
        PlayerPrefs.SetString("PlayerName", playerName);        
    }

    /// <summary>
    /// Returns count names: count - generatedCount are picked from the file without repeats, and
    /// generatedCount are generated as "玩家" plus a number. The file must have at least count -
    /// generatedCount names, or indexing fails.
    /// </summary>
    public static List<string> GetName(int count,int generatedCount)
    {
        // Removes the player's current name from the shared static list so it can't be drawn.
        // List.Remove drops only the first match, and the removal lasts until Awake reloads the
        // list.
        nameList.Remove(GetPlayerName());
        var names = new List<string>();
        var fileCount = count - generatedCount;
        // ids is a pool of unused positions, and each draw removes its position, so no file name
        // repeats. Example: 4 names and fileCount 2 leave ids [0,1,2,3]. Drawing index 1 picks
        // name 1 and leaves [0,2,3].
        var ids = new List<int>();
        for (int i = 0; i < nameList.Count; i++)
        {
            ids.Add(i);
        }
        for (int i = 0; i < fileCount; i++)
        {
            var index = UnityEngine.Random.Range(0, ids.Count);
            var nameIndex = ids[index];
            names.Add(nameList[nameIndex]);
            ids.RemoveAt(index);
        }

        var usedNumbers = new List<int>();
        var playerNumber = 0;
        // If the player is named "玩家12345", playerNumber becomes 12345 and that number is never
        // generated. For any other name the parse fails and playerNumber stays 0, which lies
        // outside the generated range.
        int.TryParse(GetPlayerName().Replace("玩家", ""), out playerNumber);
        // This loop runs count - fileCount times, which equals generatedCount.
        for (int i = 0; i < count - fileCount; i++)
        {
            // The integer Range excludes its maximum, so numbers fall in 10000 to 99998. The retry
            // loop keeps every generated number distinct.
            var number = UnityEngine.Random.Range(10000, 99999);
            while (usedNumbers.Contains(number) || playerNumber == number)
            {
                number = UnityEngine.Random.Range(10000, 99999);
            }
            usedNumbers.Add(number);
            names.Add("玩家" + number);
        }
        return names;
    }

    public static bool CheckInSensitiveList(string playerName)
    {
        // Spaces are removed before matching, so "a b" matches the word "ab". The first matching
        // word is logged, and true is returned at once.
        playerName = playerName.Replace(" ", "");
        foreach (var word in sensitiveList)
        {
            if (playerName.Contains(word) && !string.IsNullOrEmpty(word))
            {
                Debug.Log(word);
                return true;
            }
        }
        return false;
    }
}
