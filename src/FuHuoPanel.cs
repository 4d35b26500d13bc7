/*
 * Sells the revive pack through TJIap and animates its own open and close. It logs analytics
 * events when the panel opens, when the buy button is clicked, and when a purchase succeeds or
 * fails. A successful purchase adds ten revives to a PlayerPrefs counter, grants diamonds, sets
 * the VIP revive flag, refreshes the game panel's revive count and closes the panel. On failure
 * only the event is logged, and the panel stays open.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 复活礼包界面
/// </summary>
public class FuHuoPanel : BasePanel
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

    public override void OnEnter()
    {
        MrAdManager.Event("trigger_revive");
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
        if (Closing) return;
        Closing = true;
        CG.DOKill();
        CG.DOFade(0, 0.2f).SetUpdate(true).SetEase(Ease.InBack);
        panelRoot.DOScale(Vector3.zero, 0.2f).SetUpdate(true).SetEase(Ease.InBack).OnComplete(() =>
        {
            gameObject.SetActive(false);
            Closing = false;
            // Once the shrink completes, normal game speed is restored by resetting Time.timeScale
            // to 1. The tweens use unscaled time, so they finish even while the time scale is 0.
            Time.timeScale = 1;
        });
    }

    /// <summary>
    /// 购买复活
    /// </summary>
    public void OnBuyFuHuoPackage()
    {
        MrAdManager.Event("click_revive");
        TJIap.Param param = new TJIap.Param()
        {
            product =
            {
                price=10,
                name = "复活大礼包",
                description = "复活大礼包"
            }
        };
        param.cbi.Add(TJ.DevKit.EventType.发放奖励, () =>
        {
            // The counter builds up across purchases: 0 becomes 10, and a second purchase turns 10
            // into 20.
            PlayerPrefs.SetInt("FuHuoPackage", PlayerPrefs.GetInt("FuHuoPackage", 0) + 10);
            CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.diamond, 100, new Vector3(0, 0, 0));
            GameData.Instance.diamondsNum += 30;
            PlayerPrefs.SetString("FuHuoPackageBuyTime", DateTime.Now.ToString());
            HuaWeiVipController.ins.VipChangeAdsState();
            HuaWeiVipController.ins.FuHuoPackage = true;
            ((GamePanel)UIManager.Instance.GetPanel(PanelType.GamePanel)).UpDateFuHuoTimes();
            MrAdManager.Event("pay_revive", "success", "购买成功");
            OnExit();
        });
        param.cbi.Add(TJ.DevKit.EventType.不发奖励, () =>
        {
            MrAdManager.Event("pay_revive", "fail", "购买失败");
        });
        TJIap.Purchase(param);
        MrAdManager.Instance.DelayWakeUp();
    }
}
