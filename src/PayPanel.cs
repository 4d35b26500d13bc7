/*
 * Sells six diamond tiers through the in-app purchase helper. OnPay maps a button index to a
 * price, a product name and a success callback that adds that tier's diamonds with a currency
 * effect. The panel opens and closes with the same scale and fade tweens as the other panels, with
 * Closing guarding the close.
 */
using UnityEngine;
using DG.Tweening;
public class PayPanel : BasePanel
{
    public Transform panelRoot;
    CanvasGroup CG;
    bool Closing = false;
    public override void OnEnter()
    {
        gameObject.SetActive(true);
        panelRoot.localScale = Vector3.zero;
        CG = gameObject.GetOrAddComponent<CanvasGroup>();
        CG.DOKill();
        CG.alpha = 0;
        CG.DOFade(1, 0.2f).SetUpdate(true).SetEase(Ease.Linear);
        panelRoot.DOScale(Vector3.one, 0.2f).SetUpdate(true).SetEase(Ease.OutBack);
        Closing = false;
    }

    public override void OnExit()
    {
        if (Closing)
            return;
        Closing = true;
        CG.DOKill();
        CG.DOFade(0, 0.2f).SetUpdate(true).SetEase(Ease.InBack);
        // The close sound plays once per close, since repeat calls return at the Closing check
        // above.
        SoundControl.Instance.PlaySound("winClose");
        panelRoot.DOScale(Vector3.zero, 0.2f).SetUpdate(true).SetEase(Ease.InBack).OnComplete(() =>
        {
            gameObject.SetActive(false);
            Closing = false;
        });
    }

    /// <summary>
    /// Index 0 to 5 picks a tier in ascending order; for example index 2 sets price 68 and, on
    /// success, adds 420 diamonds.
    /// </summary>
    public void OnPay(int index)
    {
        var pm = new TJIap.Param();
        switch (index)
        {
            case 0:
                pm.product.price = 6f;
                pm.product.name = "钻石30";
                pm.product.description = "钻石30";
                // Only the grant callback is set in every tier, so a failed purchase leaves the
                // balance unchanged.
                pm.cbi[TJ.DevKit.EventType.发放奖励] = () =>
                {
                    CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.diamond, 100, Vector3.zero);
                    GameData.Instance.diamondsNum += 30;
                };
                break;
            case 1:
                pm.product.price = 30f;
                pm.product.name = "钻石180";
                pm.product.description = "钻石180";
                pm.cbi[TJ.DevKit.EventType.发放奖励] = () =>
                {
                    CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.diamond, 100, Vector3.zero);
                    GameData.Instance.diamondsNum += 180;
                };
                break;
            case 2:
                pm.product.price = 68f;
                pm.product.name = "钻石420";
                pm.product.description = "钻石420";
                pm.cbi[TJ.DevKit.EventType.发放奖励] = () =>
                {
                    CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.diamond, 100, Vector3.zero);
                    GameData.Instance.diamondsNum += 420;
                };
                break;
            case 3:
                pm.product.price = 128f;
                pm.product.name = "钻石960";
                pm.product.description = "钻石960";
                pm.cbi[TJ.DevKit.EventType.发放奖励] = () =>
                {
                    CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.diamond, 100, Vector3.zero);
                    GameData.Instance.diamondsNum += 960;
                };
                break;
            case 4:
                pm.product.price = 328f;
                pm.product.name = "钻石2250";
                pm.product.description = "钻石2250";
                pm.cbi[TJ.DevKit.EventType.发放奖励] = () =>
                {
                    CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.diamond, 100, Vector3.zero);
                    GameData.Instance.diamondsNum += 2250;
                };
                break;
            case 5:
                pm.product.price = 648f;
                pm.product.name = "钻石5700";
                pm.product.description = "钻石5700";
                pm.cbi[TJ.DevKit.EventType.发放奖励] = () =>
                {
                    CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.diamond, 100, Vector3.zero);
                    GameData.Instance.diamondsNum += 5700;
                };
                break;
        }
       

        // The panel stays open after a purchase; closing is left to OnExit.
        TJIap.Purchase(pm);
    }
}
