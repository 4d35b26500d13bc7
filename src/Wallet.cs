using UnityEngine;

/// <summary>
/// 菜单玩法的钱包。Money 存在 PlayerPrefs "Money" 里（改动只在内存中），Save 把存档写到文件。
/// </summary>
public class Wallet
{
    public int Money
    {
        get { return PlayerPrefs.GetInt("Money", 0); }
        set { PlayerPrefs.SetInt("Money", value); }
    }

    public void Save()
    {
        PlayerPrefs.Save();
    }
}
