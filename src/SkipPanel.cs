/*
 * Offers a paid level skip. SurePay starts a purchase for product 1; its grant-reward callback
 * saves the next level as LastLevel and advances the game, while the no-reward callback adds a
 * fail flag to the same store event.
 */
using UnityEngine;

public class SkipPanel : MonoBehaviour
{
    public void Enter()
    {
        gameObject.SetActive(true);
    }
    public void SurePay()
    {
        CoinBtnClick(1);
    }
    public void CloseExit()
    {
        gameObject.SetActive(false);
    }

    public void CoinBtnClick(int btnId)
    {
        TJIap.Param iap = new TJIap.Param();
        TJGsa.Param gsa = new TJGsa.Param();
        gsa.id = "store_coin" + btnId;
        // Only btnId 1 sets a product and callbacks; any other id passes an unconfigured Param to
        // Purchase.
        if (btnId == 1)
        {
            iap.product.price = 1;
            iap.product.name = "1元跳关";
            iap.product.description = "1元跳关";
            iap.cbi.Add(TJ.DevKit.EventType.发放奖励, () =>
            {
                PlayerPrefs.SetInt("LastLevel", GameManager.Instance.level + 1);
                GameManager.Instance.NextLevel();
                TJGsa.Event(gsa);
            });
            iap.cbi.Add(TJ.DevKit.EventType.不发奖励, () =>
            {
                gsa.dic.Add("1", "fail");
                TJGsa.Event(gsa);
            });
        }
        TJIap.Purchase(iap);
    }
}
