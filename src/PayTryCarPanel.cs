/*
 * Shows a modal panel that pauses gameplay while it is open and offers an in-app purchase of trial
 * car uses. OnEnter animates the panel in with unscaled tweens and sets Time.timeScale to 0;
 * OnExit reverses the animation, deactivates the object when it finishes and restores time scale.
 * PayForTryCar builds a purchase request. Its reward callback closes the panel, refreshes the main
 * panel and records the purchase time in PlayerPrefs; its cancel and failure callbacks only
 * restore time scale.
 */
using System;
using DG.Tweening;
using TJ.DevKit;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using EventType = TJ.DevKit.EventType;
using Object = UnityEngine.Object;

public class PayTryCarPanel : BasePanel
{
    CarItem tryCar;

    GameController gameController;

    /// <summary>
    /// Fetches GameController.Instance on first read (or whenever the cached reference compares
    /// equal to null) and reuses it afterwards.
    /// </summary>
    public GameController GameContrl
    {
        get
        {
            if (gameController == null)
            {
                gameController = GameController.Instance;
            }

            return gameController;
        }
    }


    public GameObject ads;
    
    public override void OnEnter()
    {
        gameObject.SetActive(true);
        panelRoot.localScale = Vector3.zero;
        CG = gameObject.GetOrAddComponent<CanvasGroup>();
        CG.DOKill();
        CG.alpha = 0;

        // SetUpdate(true) runs these tweens on unscaled time, which they need because timeScale is
        // set to 0 at the end of this same call.
        CG.DOFade(1, .2f).SetEase(Ease.Linear).SetUpdate(true);
        panelRoot.DOScale(Vector3.one, .2f).SetEase(Ease.OutBack).SetUpdate(true);

        Closing = false;
        Time.timeScale = 0f;
    }

    void Start()
    {
        TJCfg.WaitForData(() =>
        {
            // The ads object stays in its scene state until TJCfg data is ready, then follows
            // TJCfg.adOpen.
            ads.SetActive(TJCfg.adOpen);
        });
    }

    bool Closing;
    CanvasGroup CG;
    public Transform panelRoot;

    public override void OnExit()
    {
        // Closing stops a second OnExit from restarting the close animation; the completion
        // callback clears it.
        if (Closing)
            return;

        Closing = true;
        CG.DOKill();

        CG.DOFade(0, .2f).SetEase(Ease.InBack).SetUpdate(true);
        panelRoot.DOScale(Vector3.zero, .2f).SetEase(Ease.InBack).SetUpdate(true).OnComplete(() =>
        {
            gameObject.SetActive(false);
            Closing = false;
        });

        // Time scale returns to 1 as soon as closing starts, not when the animation ends.
        Time.timeScale = 1f;
    }
    public void PayForTryCar()
    {
        TJIap.Param iap = new TJIap.Param
        {
            product =
            {
                price = 10,
                name = "试用新车十次",
                description = "试用新车十次"
            }
        };
        iap.cbi.Add(EventType.发放奖励, () =>
        {
            OnExit();
            HuaWeiVipController.ins.VipChangeAdsState();

            //更新主面板试车状态
            ((MainPanel) (UIManager.Instance.GetPanel(PanelType.MainPanel))).UpdatePayForTryCarState();

            // Example: maxCarLevel 45 gives 55, clamped to 50; maxCarLevel -20 gives -10, clamped
            // to 1.
            tryCar = SlotManager.Instance.GetCarItemById(Mathf.Clamp(GameData.Instance.maxCarLevel + 10, 1, 50));
            // The purchase time is saved as the local DateTime string under the key
            // "PayTryCarTenTimes".
            PlayerPrefs.SetString("PayTryCarTenTimes", DateTime.Now.ToString());
        });

        // On cancel or failure the panel stays visible, but the game is unpaused.
        iap.cbi.Add(EventType.取消, () => { Time.timeScale = 1f; });
        iap.cbi.Add(EventType.失败, () => { Time.timeScale = 1f; });
        TJIap.Purchase(iap);
        MrAdManager.Instance.DelayWakeUp();
    }

    public void OnFuHuoBtnClick()
    {
        // Deactivates at once, skipping OnExit's animation and its time-scale reset.
        this.gameObject.SetActive(false);
        UIManager.Instance.GetPanel(PanelType.FuHuoPanel).OnEnter();
    }
}
