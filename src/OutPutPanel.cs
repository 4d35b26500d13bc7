/*
 * Sells a permanent double-income upgrade. The success callback stores DoubleAdditionForever in
 * PlayerPrefs and sets the matching flag on the VIP controller. The panel stays open until OnClose
 * is called.
 */
using UnityEngine;
using DG.Tweening;

public class OutPutPanel : BasePanel
{

    CanvasGroup CG;
    public Transform panelRoot;
    public override void OnEnter()
    {
        gameObject.SetActive(true);
        panelRoot.localScale = Vector3.zero;
        CG = gameObject.GetOrAddComponent<CanvasGroup>();
        CG.DOKill();
        CG.alpha = 0;
        CG.DOFade(1, 0.2f).SetUpdate(true).SetEase(Ease.Linear);
        panelRoot.DOScale(Vector3.one, 0.2f).SetUpdate(true).SetEase(Ease.OutBack);
    }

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

        var pm = new TJIap.Param();
        pm.product.price = 6f;
        pm.product.name = "收益永久双倍";
        pm.product.description = "收益永久双倍";
        pm.cbi[TJ.DevKit.EventType.发放奖励] = () =>
        {

            // The PlayerPrefs entry persists across sessions, and the controller field is set
            // alongside it for the current run.
            PlayerPrefs.SetInt("DoubleAdditionForever", 1);
            HuaWeiVipController.ins.DoubleAdditionForever = true;
        };

        TJIap.Purchase(pm);

        MrAdManager.Instance.DelayWakeUp();
    }
}
