/*
 * Offers a starter pack through the in-app purchase helper and animates itself in and out. OnBuy
 * builds the purchase request with a success and a failure callback. Only the success callback
 * grants diamonds, records the purchase in PlayerPrefs and closes the panel.
 */
using UnityEngine;
using DG.Tweening;
using System;
using UnityEngine.UI;

public class NewPackagePanel : BasePanel
{


    CanvasGroup CG;
    public Transform panelRoot;


    public override void OnEnter()
    {
        MrAdManager.Event("trigger_tiro", "", "");
        gameObject.SetActive(true);
        panelRoot.localScale = Vector3.zero;
        CG = gameObject.GetOrAddComponent<CanvasGroup>();
        CG.DOKill();
        CG.alpha = 0;
        CG.DOFade(1, 0.2f).SetUpdate(true).SetEase(Ease.Linear);
        panelRoot.DOScale(Vector3.one, 0.2f).SetUpdate(true).SetEase(Ease.OutBack);
    }

    /// <summary>
    /// Fades and shrinks over 0.2 seconds on unscaled time, deactivating the object only when the
    /// scale tween ends.
    /// </summary>
    public void OnClose()
    {
        CG.DOKill();
        CG.DOFade(0, 0.2f).SetUpdate(true).SetEase(Ease.InBack);
        panelRoot.DOScale(Vector3.zero, 0.2f).SetUpdate(true).SetEase(Ease.InBack).OnComplete(() =>
        {
            gameObject.SetActive(false);
        });
    }

    public void OnBuy()
    {
        MrAdManager.Event("click_tiro", "", "");
        var pm = new TJIap.Param();
        pm.product.price = 8f;
        pm.product.name = "新手礼包";
        pm.product.description ="新手礼包";
        pm.cbi[TJ.DevKit.EventType.发放奖励] = () =>
        {

            // The purchase time, the grant date and the NewPackageIsBuy flag are all written to
            // PlayerPrefs, so they can be read in later sessions.
            PlayerPrefs.SetString("BuyNewPackageTime", DateTime.Now.ToString());
            HuaWeiVipController.ins.NewPackage = true;

            CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.diamond, 100, Vector3.zero);
            // Adds 30 diamonds alongside a currency effect played at the world origin.
            GameData.Instance.diamondsNum += 30;
            PlayerPrefs.SetString("NewPackageGetDiamonds", DateTime.Now.Date.ToString());
            PlayerPrefs.SetInt("NewPackageIsBuy", 1);
            OnClose();

            MrAdManager.Event("pay_tiro", "success", "购买成功");
        };
        pm.cbi[TJ.DevKit.EventType.不发奖励] = () =>
        {
            MrAdManager.Event("pay_tiro", "fail", "购买失败");
            Debug.Log("购买失败");
        };
        TJIap.Purchase(pm);

        // Called right after Purchase returns, without waiting for either callback.
        MrAdManager.Instance.DelayWakeUp();
    }
}
