/*
 * Sells a crit boost for diamonds or for a rewarded video. OnEnter fades in the backdrop, pops the
 * panel in, and prices the boost from a car item picked by the player's highest car level. Both
 * purchase paths set Slot.goldNum to 20, close the panel and refresh the main panel's crit
 * display.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// 暴击发生器
/// </summary>
public class CritMechinePanel : BasePanel
{
    #region UI 组件
    private GameController gameController;
    /// <summary>
    /// Caches GameController.Instance on the first read, so later reads skip the singleton lookup.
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
    public Image panelBg;
    public Transform panel;
    public Text diamondTxt;

    int diamondNum;
    public Button videoBtn;
    #endregion


    public override void OnEnter()
    {
        panelBg.gameObject.SetActive(true);
        panelBg.color = new Color(0, 0, 0, 0);
        panel.localScale = Vector3.zero;
        panelBg.DOFade(0.9f, 0.2f);
        // SetUpdate(true) runs the pop-in on unscaled time, so it still plays while Time.timeScale
        // is 0.
        panel.DOScale(1, 0.2f).SetEase(Ease.OutBack).SetUpdate(true);

        // The price comes from the car five levels below the highest, clamped to ids 1 to 45. A
        // max level of 12 gives id 7, 3 gives 1, and 60 gives 45.
        CarItem currentCarItem = SlotManager.Instance.GetCarItemById(Mathf.Clamp(GameData.Instance.maxCarLevel - 5, 1, 45));
        diamondNum = currentCarItem.buy_diamond;
        diamondTxt.text = diamondNum.ToString();
        GameContrl.AdObjActive(videoBtn.gameObject);
    }

    public override void OnExit()
    {
        panelBg.DOFade(0, 0.2f);
        panel.DOScale(0, 0.2f).SetEase(Ease.InBack).SetUpdate(true).OnComplete(() =>
        {
            panelBg.gameObject.SetActive(false);
        });
    }


    public void BuyBtnClick()
    {

        // diamondNum is only set in OnEnter, so the panel must be entered before a buy is checked.
        if (GameData.Instance.diamondsNum >= diamondNum)
        {
            GameData.Instance.diamondsNum -= diamondNum;

            Slot.goldNum = 20;
            GameController.EventDispatcher.DispatchEvent("event_updatecoin", GameData.Instance.coinNum);
            OnExit();
            ((MainPanel)UIManager.Instance.GetPanel(PanelType.MainPanel)).UpdateCritState();
            MrAdManager.Event("dio_crit");
        }
        else
        {
            //提示钻石不足
            TipManager.ins.ShowText("钻石不足");
        }

    }
    public void VideoBtnClick()
    {
        // The reward is granted only inside the completion callback, and no diamonds are spent on
        // this path.
        MrAdManager.Instance.ShowIncent(() =>
        {
            Slot.goldNum = 20;
            OnExit();
            ((MainPanel)UIManager.Instance.GetPanel(PanelType.MainPanel)).UpdateCritState();
            MrAdManager.Event("ad_crit");
        });
    }
}
