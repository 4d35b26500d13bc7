/*
 * Offers the coins earned while the game was closed, either as is or doubled after a rewarded ad.
 * SetReward stores the amount and shows it formatted. OnEnter animates the panel in and lets the
 * game controller set whether the double button shows. Both claim buttons add to GameData.coinNum
 * and end with OnExit, whose Closing flag stops repeat claims until the close tween completes.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class OfflineRewardPanel : BasePanel
{ 

	public Button rewardBtn;
    public Button doubleBtn;
    public Button closeBtn;
    public Text rewardText;
    public Transform coinFactory;
    CanvasGroup CG;
    public Transform panelRoot;
    bool Closing = false;
    /// <summary>
    /// Kept across claims; it changes only when SetReward is called again.
    /// </summary>
    double reward = 0;
    private void Awake()
	{
        closeBtn.onClick.AddListener(CloseBtnClick);
        rewardBtn.onClick.AddListener(RewardBtnClick);
        doubleBtn.onClick.AddListener(DoubleBtnClick);
    }
    void OnEnable()
    {
    }


    void CloseBtnClick()
    {
        OnExit();
        SoundControl.Instance.PlaySoundUI("umenucl01");
    }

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
        // The double button's visibility is handed to the game controller each time the panel
        // opens.
        GameController.Instance.AdObjActive(doubleBtn.gameObject);
        MrAdManager.Event("downprofit4", "", "");
        MrAdManager.Instance.ShowBanner();
    }

    public override void OnExit()
    {
        if (Closing)
            return;
        Closing = true;
        CG.DOKill();
        CG.DOFade(0, 0.2f).SetUpdate(true).SetEase(Ease.InBack);
        panelRoot.DOScale(Vector3.zero, 0.2f).SetUpdate(true).SetEase(Ease.InBack).OnComplete(() =>
        {
            gameObject.SetActive(false);
            Closing = false;
            // The named timer is destroyed only after the close tween ends, not when OnExit
            // starts.
            TimerManager.Destroy("UpSpeedPanelShowTime");
        });
        MrAdManager.Event("downprofit3", "", "");

        MrAdManager.Instance.CloseBanner();
    }

    public void SetReward(double amount)
    {
        reward = amount;
        // Converted to decimal for FormatNum, while the raw double is kept for the payout.
        rewardText.text = ((decimal)reward).FormatNum(2);
    }

    void RewardBtnClick()
    {
        if (Closing)
            return;
        SoundControl.Instance.PlaySoundUI("GetAward");
        CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.coin, 100, coinFactory.position);
        GameData.Instance.coinNum += reward;
        OnExit();

        MrAdManager.Event("downprofit1", "", "");
    }

    void DoubleBtnClick()
    {
        if (Closing)
            return;
        MrAdManager.Instance.ShowIncent(delegate {
            SoundControl.Instance.PlaySoundUI("GetAward");
            CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.coin, 100, coinFactory.position);
            // Runs in the rewarded-ad callback and adds twice the stored amount; for example a
            // reward of 250 adds 500 coins.
            GameData.Instance.coinNum += reward * 2;
            OnExit();
            MrAdManager.Event("downprofit2", "", "");


        }, null, true);
    }
    string NumToString(double num)
    {
        string curCoin = "";
        if (num < 1e3)
        {
            curCoin = num.ToString();
        }
        else if (num < 1e6)
        {
            curCoin = (num / 1000).ToString("f2") + "k";
        }
        else if (num < 1e9)
        {
            curCoin = (num / 1000000).ToString("f2") + "m";
        }
        else if (num < 1e12)
        {
            curCoin = (num / 1000000000).ToString("f2") + "b";
        }
        else if (num < 1e15)
        {
            curCoin = (num / 1000000000000).ToString("f2") + "t";
        }
        else
        {
            curCoin = 999.ToString("f2") + "t";
        }
        return curCoin;
    }
}
