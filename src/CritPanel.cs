/*
 * Shows a crit result. TriggerCritCar plays a sound and opens the panel with a fade and pop-in. It
 * then fills two image-and-label pairs with the current and target cars, looked up by id. The get
 * button closes the panel and then requests an interstitial ad.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class CritPanel : BasePanel
{
    #region UI 组件
    private GameController gameController;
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
    public Image nowImg;
    public Image targetImg;
    public Text nowTxt;
    public Text targetTxt;
    #endregion
    CarItem nowItem;
    CarItem targetItem;

    public override void OnEnter()
    {
        panelBg.gameObject.SetActive(true);
        panelBg.color = new Color(0, 0, 0, 0);
        panel.localScale = Vector3.zero;
        panelBg.DOFade(0.9f, 0.2f);
        panel.DOScale(1, 0.2f).SetEase(Ease.OutBack).SetUpdate(true);
    }

    public override void OnExit()
    {
        panelBg.DOFade(0, 0.2f);
        // The backdrop is deactivated only after the shrink finishes, so it stays visible through
        // the close animation.
        panel.DOScale(0, 0.2f).SetEase(Ease.InBack).SetUpdate(true).OnComplete(() =>
        {
            panelBg.gameObject.SetActive(false);
        });
    }

    public void GetBtnClick()
    {
        OnExit();
        MrAdManager.Instance.ShowInsert();
    }

    /// <summary>
    /// 暴击出现
    /// </summary>
    public void TriggerCritCar(int currentCarId, int targetCarId)
    {
        SoundControl.Instance.PlaySound("Victory01", 1f);
        OnEnter();
        nowItem = SlotManager.Instance.GetCarItemById(currentCarId);
        targetItem = SlotManager.Instance.GetCarItemById(targetCarId);
        // Each sprite is loaded from Resources by the item's SpritePath, and SetNativeSize resizes
        // the image to fit it. The labels use the raw ids, so ids 4 and 7 show Lv4 and Lv7.
        nowImg.sprite = Resources.Load<Sprite>(nowItem.SpritePath);
        nowImg.SetNativeSize();
        nowTxt.text = "Lv" + currentCarId;

        targetImg.sprite = Resources.Load<Sprite>(targetItem.SpritePath);
        targetImg.SetNativeSize();
        targetTxt.text = "Lv" + targetCarId;

        MrAdManager.Event("trigger_crit");
    }
}
