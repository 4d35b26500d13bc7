/*
 * Shows the popup for a newly reached car level and pays out its diamond bonus. SetNewCar must run
 * before the panel is used. It loads the car image and labels. From the car's ID, the package
 * type, the ad setting and the channel, it also decides which reward buttons are visible and how
 * many diamonds diamondreward holds. The two click handlers then read diamondreward and isBigSeven
 * to credit diamonds. Both end through OnExit, whose Closing flag blocks further clicks while the
 * close tween runs.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class NewCarPanel : BasePanel

{




    public Text coinTxt;
    public Text currencyTxt;
    public Text diamondTxt;


    public Text CarNameTxt;
    public Text CarBilityTxt;
    public Image carImage;
    public GameObject diamondReward;
    public GameObject freeDiamondReward;
    /// <summary>
    /// Text components read from the two reward objects in Awake; SetNewCar writes the same diamond
    /// count into both.
    /// </summary>
    Text diamondrewardTxt;
    Text freeDiamondrewardTxt;


    public Button rewardBtn;
    public Button freeBtn;
    /// <summary>
    /// Set by SetNewCar for car IDs of 7 and up; when true, RewardBtnClick grants nothing, so that
    /// level's diamonds come only through the ad-backed free button.
    /// </summary>
    bool isBigSeven = false;
    /// <summary>
    /// Diamonds tied to the current car, taken from newcar_addiamond for IDs of 7 and up outside
    /// the XS package, or from newcar_diamond below 7; zero when the XS package removes the bonus.
    /// </summary>
    public int diamondreward = 0;

    CanvasGroup CG;
    public Transform panelRoot;
    /// <summary>
    /// True from the start of OnExit until its scale tween completes; the click handlers and OnExit
    /// return early while it is set, so one press cannot pay or close twice.
    /// </summary>
    bool Closing = false;
    private void Awake()
    {

        // Listeners are added once here, so the handlers read whatever SetNewCar stored most
        // recently.
        diamondrewardTxt = diamondReward.GetComponent<Text>();
        freeDiamondrewardTxt = freeDiamondReward.GetComponent<Text>();
        rewardBtn.onClick.AddListener(RewardBtnClick);
        freeBtn.onClick.AddListener(FreeBtnClick);

    }

    void OnEnable()
    {
        // Diamond and currency labels are refreshed each time the object becomes active; the coin
        // label changes only through UpdateCoin.
        diamondTxt.text = GameData.Instance.diamondsNum.FormatNum(2);
        currencyTxt.text = GameData.Instance.currencyNum.FormatNum(2);
    }

    public void SetNewCar(CarItem carItem)
    {
        carImage.sprite = Resources.Load<Sprite>(carItem.SpritePath);
        // Resizes the image to the loaded sprite's pixel size, so sprites of different sizes keep
        // their proportions.
        carImage.SetNativeSize();
        CarNameTxt.text = "Lv." + carItem.ID;
        CarBilityTxt.text = "操控+" + carItem.desccontrol;
        // From ID 10 on this runs on every call, so UnlockTimeProp on the main panel is reached
        // again for each later car.
        if (carItem.ID >= 10)
        {
            (UIManager.Instance.GetPanel(PanelType.MainPanel) as MainPanel).UnlockTimeProp();
        }
        if (carItem.ID >= 7)
        {
            isBigSeven = true;

            // In the XS package the bonus is removed outright: no diamond label, no free button
            // and a zero reward, so the reward button only closes the panel.
            if (GameController.Instance.packageType == PackageType.XS)
            {
                diamondReward.SetActive(false);
                freeBtn.gameObject.SetActive(false);
                diamondreward = 0;
            }
            else
            {
                diamondreward = carItem.newcar_addiamond;
                diamondrewardTxt.text = diamondreward.ToString();

                // Even with a positive bonus the plain diamond label stays hidden here; the amount
                // is offered only through the free button, shown when ads are on or when the
                // channel is in the listed set.
                if (diamondreward > 0)
                {
                    if (TJCfg.adOpen)
                    {
                        diamondReward.SetActive(false);
                        freeBtn.gameObject.SetActive(true);
                    }
                    else
                    {
                        // Channels in this list get the free button even with ads off; any other
                        // channel sees neither the label nor the free button.
                        switch (TJApp.channel)
                        {
                            case "xiaomi":
                            case "oppo":
                            case "lenovo":
                            case "meizu":
                            case "baidu":
                            case "jinli":
                            case "jiuyou":
                            case "uc":
                            case "4399":


                                diamondReward.SetActive(false);
                                freeBtn.gameObject.SetActive(true);
                                break;
                            default:
                                diamondReward.SetActive(false);
                                freeBtn.gameObject.SetActive(false);
                                break;
                        }
                    }
                }
                else
                {
                    diamondReward.SetActive(false);
                    freeBtn.gameObject.SetActive(false);
                }
            }
            
        }
        else
        {
            isBigSeven = false;
            // Below ID 7 the bonus is shown as a label and paid by the plain reward button; for
            // example newcar_diamond 4 makes the label read 4 and the click add 4 diamonds.
            diamondreward = carItem.newcar_diamond;
            if (diamondreward > 0)
            {
                diamondReward.SetActive(true);
            }
            else
            {
                diamondReward.SetActive(false);
            }
            freeBtn.gameObject.SetActive(false);

        }
        // The reward button is shown in every branch, so the panel can always be closed through it
        // even when it pays nothing.
        rewardBtn.gameObject.SetActive(true);
        diamondrewardTxt.text = diamondreward.ToString();
        freeDiamondrewardTxt.text = diamondreward.ToString();
        // Analytics event carrying the reached car ID.
        MrAdManager.Event("car_level", "owncarlevel", carItem.ID.ToString());
    }

    void CloseBtnClick()
    {
        SoundControl.Instance.PlaySoundUI("umenucl01");
        OnExit();
    }

    public override void OnEnter()
    {
        SoundControl.Instance.PlaySoundUI("level_up");
        gameObject.SetActive(true);
        // Scale and alpha start at zero and tween to full over 0.2 seconds; SetUpdate(true) runs
        // the tweens on unscaled time, so they play even when the time scale is zero.
        panelRoot.localScale = Vector3.zero;
        CG = gameObject.GetOrAddComponent<CanvasGroup>();
        // Kills any tween still running on the canvas group, such as a fade-out started just
        // before, so the two fades don't fight.
        CG.DOKill();
        CG.alpha = 0;
        CG.DOFade(1, 0.2f).SetUpdate(true).SetEase(Ease.Linear);
        panelRoot.DOScale(Vector3.one, 0.2f).SetUpdate(true).SetEase(Ease.OutBack);
        Closing = false;
        MrAdManager.Instance.ShowBanner();
    }

    public override void OnExit()
    {
        if(Closing)
            return;
        // Closing is cleared only in the tween's completion callback, which also deactivates the
        // object.
        Closing = true;
        CG.DOKill();
        CG.DOFade(0, 0.2f).SetUpdate(true).SetEase(Ease.InBack);
        panelRoot.DOScale(Vector3.zero, 0.2f).SetUpdate(true).SetEase(Ease.InBack).OnComplete(() =>
        {
            gameObject.SetActive(false);
            Closing = false;
        });
        MrAdManager.Instance.CloseBanner();
    }

    void RewardBtnClick()
    {
        if (Closing)
            return;
        
        SoundControl.Instance.PlaySoundUI("GetAward");
        Debug.Log("++++++++++++" + diamondreward + "++++++++++" + isBigSeven);
        // Pays only below ID 7; for example ID 3 with a reward of 4 adds 4 diamonds, while ID 8
        // adds nothing here.
        if (diamondreward > 0&&!isBigSeven)
        {
            GameData.Instance.diamondsNum += diamondreward;
            CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.diamond, 100, diamondReward.transform.position);
        }
        OnExit();
        // The broadcast carries the coin count, not the diamond count, even though only diamonds
        // changed.
        GameController.EventDispatcher.DispatchEvent("event_updatecoin", GameData.Instance.coinNum);
        MrAdManager.Event("unlock1","","");
    }

    void FreeBtnClick()
    {
        if (Closing)
            return;

        // The callback adds twice diamondreward whatever isBigSeven is, so a bonus of 5 yields 10
        // diamonds.
        MrAdManager.Instance.ShowIncent(delegate {
            SoundControl.Instance.PlaySoundUI("GetAward");

            if (diamondreward > 0)
            {
                CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.diamond, 100, diamondReward.transform.position);
            }
            GameData.Instance.diamondsNum += diamondreward*2;
            OnExit();
            GameController.EventDispatcher.DispatchEvent("event_updatecoin", GameData.Instance.coinNum);
            MrAdManager.Event("unlock2", "", "");

        }, null, true);
    }

    public override void UpdateCoin(double coinnum)
    {
        // Skipped while the panel is inactive; the coin label then keeps its last value until an
        // update arrives while it is visible.
        if (gameObject.activeInHierarchy)
        {
            coinTxt.text = ((decimal)coinnum).FormatNum(2);
        }
    }

  
}
