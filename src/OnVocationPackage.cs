/*
 * Sells a large diamond pack through the in-app purchase helper. Start shows or hides an ads
 * object once TJCfg reports its data ready. OnBuy attaches success and failure callbacks. Only the
 * success callback grants the diamonds, sets a PlayerPrefs flag, updates the VIP ad state and
 * closes the panel.
 */
using UnityEngine;
using TJ.DevKit;
using DG.Tweening;

public class OnVocationPackage : BasePanel
{
    public GameObject ads;

    void Start()
    {
        // adOpen is read inside this callback, so the ads object is toggled only after config data
        // has arrived.
        TJCfg.WaitForData(()=> {
            ads.SetActive(TJCfg.adOpen);
        });
    }

    CanvasGroup CG;
    public Transform panelRoot;
    public override void OnEnter()
    {
        MrAdManager.Event("trigger_summer", "", "");
        gameObject.SetActive(true);
        panelRoot.localScale = Vector3.zero;
        CG = gameObject.GetOrAddComponent<CanvasGroup>();
        CG.DOKill();
        CG.alpha = 0;
        CG.DOFade(1, 0.2f).SetUpdate(true).SetEase(Ease.Linear);
        panelRoot.DOScale(Vector3.one, 0.2f).SetUpdate(true).SetEase(Ease.OutBack);
    }

    public override void OnExit()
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
        MrAdManager.Event("click_summer", "", "");
        var pm = new TJIap.Param();
        pm.product.price = 668f;
        pm.product.name = "暑期特惠大礼包";
        pm.product.description = "暑期特惠大礼包";
        pm.cbi[TJ.DevKit.EventType.发放奖励] = () =>
        {
            CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.diamond, 100, Vector3.zero);
            // Adds 6000 diamonds, then sets IsHaveOnVacationPackage to 1 so the purchase persists
            // across sessions.
            GameData.Instance.diamondsNum += 6000;
            PlayerPrefs.SetInt("IsHaveOnVacationPackage", 1);
            HuaWeiVipController.ins.VipChangeAdsState();
            OnExit();
            MrAdManager.Event("pay_summer", "success", "购买成功");
        };
        pm.cbi[TJ.DevKit.EventType.不发奖励] = () =>
        {
            MrAdManager.Event("pay_summer", "fail", "购买失败");
        };
        TJIap.Purchase(pm);

        // Called right after Purchase returns, without waiting for either callback.
        MrAdManager.Instance.DelayWakeUp();
    }

}
