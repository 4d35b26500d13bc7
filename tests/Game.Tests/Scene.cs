using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Starts the game's scene as the host does and drives it with the host's commands.</summary>
public static class Scene
{
    static Scene()
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Path.Combine(Path.GetTempPath(), "game-tests-playerprefs.json"));
    }

    /// <summary>A first start from empty PlayerPrefs (or, with keepPrefs, a restart that reads the saved file).</summary>
    public static void Start(bool keepPrefs = false, string channel = "default")
    {
        EngineLoop.Reset();
        if (keepPrefs) PlayerPrefs.Load();
        SlotPanel.hasInited = false;
        Slot.goldNum = 0;
        TJIap.TestPaid = false;
        TJApp.channel = channel;
        UnityEngine.Random.InitState(7);
        SceneBuilder.Build();
        EngineLoop.Run(0.1f);
    }

    /// <summary>One typed command line, as the host takes it.</summary>
    public static void Do(string line)
    {
        Program.Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
        EngineLoop.Step();
        EngineLoop.Step();
    }

    public static GameObject Find(string path) => Program.Find(path);

    public static string Text(string path) => Find(path).GetComponent<Text>().text;

    /// <summary>The car level (0 = none) in each board slot.</summary>
    public static int[] Board() => SlotPanel.Instance.slotList.Select(s => s.GetItemId()).ToArray();
}
