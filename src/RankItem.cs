/*
 * Fills one ranking row and makes it visible. meObj marks the local player's row.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 多人模式结算的一行排名，玩家自己的一行高亮
/// </summary>
public class RankItem : MonoBehaviour
{
    public Text rankTxt;
    public Text nameTxt;
    public GameObject meObj;

    public void Display(int rank, string playerName, bool me)
    {
        gameObject.SetActive(true);
        rankTxt.text = rank.ToString();
        nameTxt.text = playerName;
        meObj.SetActive(me);
    }
}
