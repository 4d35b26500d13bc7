/*
 * Runs the level flow for the menu game mode. The manager creates its own GameObject on first use
 * and keeps it across scene loads, so the level, last points, wallet and cutter survive Reload.
 * LevelOver records the result and raises OnWin. NextLevel saves the incremented level and then
 * calls Reload. GetReward pays the stored points into the wallet.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 菜单玩法的关卡管理（单例）。重开关卡会重新加载场景，而重开次数要跨场景保留（每第 3 次重开播一次插屏），
/// 所以它不挂在 "Scripts" 上，而是第一次用到时自建一个跨场景保留的对象 "GameManager"。
/// 关卡号存在 PlayerPrefs "LastLevel"，默认第 1 关。
/// </summary>
public class GameManager : MonoBehaviour
{
    private static GameManager _instance;

    public static GameManager Instance
    {
        get
        {
            if (_instance == null)
            {
                // AddComponent runs Awake immediately, so level is already read from PlayerPrefs
                // when Instance returns.
                _instance = new GameObject("GameManager").AddComponent<GameManager>();
                DontDestroyOnLoad(_instance.gameObject);
            }
            return _instance;
        }
    }

    /// <summary>
    /// 关卡结束时发出（胜负都发），参数为本关得分
    /// </summary>
    public static event Action<int> OnWin;

    public int level;
    public bool gameIsWin;
    public int reStartCount;
    public UIGameManager nowUI;
    public SevenSignManager sevenManager;
    public Wallet wallet = new Wallet();
    public Cutter cutter = new Cutter();

    /// <summary>
    /// 上一关的得分，领奖时按倍数发放
    /// </summary>
    private int points;

    private void Awake()
    {
        level = PlayerPrefs.GetInt("LastLevel", 1);
    }

    /// <summary>
    /// 结束本关：记下胜负和得分，停下切刀，通知结束界面
    /// </summary>
    public void LevelOver(bool isWin, int points)
    {
        gameIsWin = isWin;
        this.points = points;
        cutter.isMoving = false;
        SoundManager.Instance.DigSound(false);
        // The handlers receive the score. The null-conditional call makes a level end with no
        // subscribers a no-op.
        OnWin?.Invoke(points);
    }

    /// <summary>
    /// 重开本关：重新加载场景
    /// </summary>
    public void Reload()
    {
        gameIsWin = false;
        cutter.isMoving = false;
        // Reloads build index 0. This object and its cutter instance stay the same across the
        // load.
        SceneManager.LoadScene(0);
    }

    /// <summary>
    /// 进入下一关并保存
    /// </summary>
    public void NextLevel()
    {
        level++;
        // Saved before the reload, so a restart resumes on the new level.
        PlayerPrefs.SetInt("LastLevel", level);
        Reload();
    }

    /// <summary>
    /// 按倍数领取上一关的得分
    /// </summary>
    public void GetReward(int multiple)
    {
        // For example, 150 points with multiple 3 adds 450.
        wallet.Money += points * multiple;
    }

    /// <summary>
    /// 好评引导：第一次通关领奖后显示一次
    /// </summary>
    public void AppreciateGuid()
    {
        // The flag is set before the panel is shown, so the panel appears only once per install.
        if (PlayerPrefs.GetInt("AppreciateGuid", 0) == 0)
        {
            PlayerPrefs.SetInt("AppreciateGuid", 1);
            nowUI.guidPanel.SetActive(true);
        }
    }
}
