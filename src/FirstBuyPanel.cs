/*
 * Sells the first-purchase pack through TJIap and animates its own open and close. Start toggles
 * the ads object once TJCfg data is ready. OnPay registers a reward callback and starts the
 * purchase. Only that callback grants diamonds, records the purchase in PlayerPrefs and closes the
 * panel. The Closing flag keeps a second OnExit from restarting the close animation.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 首次购买礼包界面
/// </summary>
public class FirstBuyPanel : BasePanel
{
    public GameObject ads;

    bool Closing;
    CanvasGroup CG;
    public Transform panelRoot;

    private void Start()
    {
        TJCfg.WaitForData(() =>
        {
            ads.SetActive(TJCfg.adOpen);
        });
    }

    /// <summary>
    /// 购买首充礼包
    /// </summary>
    public void OnPay()
    {
        TJIap.Param param = new TJIap.Param
        {
            product =
            {
                price=6,
                name = "首充礼包",
                description = "首充礼包"
            }
        };
        // The 发放奖励 callback is the only place the reward is granted. If the purchase never raises
        // it, the panel stays open and nothing is stored.
        param.cbi.Add(TJ.DevKit.EventType.发放奖励, () =>
        {
            PlayerPrefs.SetString("FirstBuyPackageBuyTime", DateTime.Now.ToString());
            CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.diamond, 100, new Vector3(0, 0, 0));
            GameData.Instance.diamondsNum += 50;
            HuaWeiVipController.ins.VipChangeAdsState();
            PlayerPrefs.SetString("FirstBuyPackageGetDiamonds", DateTime.Now.Date.ToString());
            PlayerPrefs.SetInt("HaveBuyFirstBuyPackage", 1);
            OnExit();
        });
        TJIap.Purchase(param);
        MrAdManager.Instance.DelayWakeUp();
    }

    public override void OnEnter()
    {
        gameObject.SetActive(true);
        panelRoot.localScale = Vector3.zero;
        // CG is assigned only here, so OnExit needs OnEnter to have run first.
        CG = gameObject.GetOrAddComponent<CanvasGroup>();
        CG.DOKill();
        CG.alpha = 0;
        CG.DOFade(1, 0.2f).SetUpdate(true).SetEase(Ease.Linear);
        panelRoot.DOScale(Vector3.one, 0.2f).SetUpdate(true).SetEase(Ease.OutBack);
        Closing = false;
    }

    public override void OnExit()
    {
        if (Closing) return;
        Closing = true;
        CG.DOKill();
        CG.DOFade(0, 0.2f).SetUpdate(true).SetEase(Ease.InBack);
        panelRoot.DOScale(Vector3.zero, 0.2f).SetUpdate(true).SetEase(Ease.InBack).OnComplete(() =>
        {
            gameObject.SetActive(false);
            Closing = false;
        });
    }
}
