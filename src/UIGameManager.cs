/*
 * Runs the main UI canvas. Awake finds child objects by fixed hierarchy paths, caches the buttons
 * and panels, and wires their handlers. While enabled, it subscribes to GameManager.OnWin to show
 * the level-end panel, whose two buttons act differently after a win and after a loss. Redeem
 * codes come in three prefix families, each usable once, and their used state is kept as a
 * three-letter string in PlayerPrefs "REDEEM". On the "huawei" channel, Awake queries past
 * purchases to apply a paid level skip. GameTool adds EventTrigger entries to objects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;
using UnityEngine.UI;
using DG.Tweening;
using System;
using UnityEngine.EventSystems;

public class UIGameManager : MonoBehaviour
{
    //主页按钮
    private Button shopBtn;
    private GameObject startBgBtn;
    private GameObject playTextBtn;
    private GameObject sevenSignPanel;

    public GameObject guidPanel;

    private Button setBtn;//设置
    private Button signBtn;//签到
    public Button reStartBtn;//重玩
    public GameObject pointerObj;//指引手掌
    public GameObject pointerText;//指引说明文字

    private GameObject shopObj;//商店界面
    private GameObject gameOverAnim;//游戏结束界面
    private GameObject menuAnim;//主菜单界面
    private GameObject SettingsPanelObj;

    private Button collectBtn;
    private Button get5XBtn;
    private Text pointText;
    private Text overlvl;
    private Text overlvlgo;
    private Image winImage;
    private Image colorImage;
    private Button shopBackBtn;
    private Button addMoneyBtn;
    private Button setSFXBtn;
    private Button musicBtn;
    private GameObject setPanel;

    /// <summary>
    /// True while the settings panel is slid down to y -315, and false while it rests at y 315.
    /// Awake starts it false.
    /// </summary>
    private bool isSetTrue = false;

    //兑换码面板
    private Button duiHuanBtn;
    private Button sureBtn;
    private Button conversionBackBtn;
    private GameObject tipText;
    private GameObject redeemPanel;
    private GameObject redeemBg;
    private InputField redeemInput;
    /// <summary>
    /// Every successful branch of RedeemCode sets this to 1, and RedeemBtnClick reads it to choose
    /// between the coin and diamond effects.
    /// </summary>
    private int redeemRewardType;

    //确认收入或提示框
    private GameObject surePanel;
    private Button sureAdsBtn;
    private GameObject cancelBtn;
    private Action sureAction;
    private Text adsText;

    private string redeemFile = "";//兑换码文件字符串
    /// <summary>
    /// Holds one letter per code family. "n", "p" and "c" mean unused, and "s" replaces a letter
    /// once that family's code is redeemed. Awake overwrites the array from PlayerPrefs.
    /// </summary>
    private string[] redeemType = new string[] { "n", "p", "c" };//兑换码文件

    //跳关面板
    private GameObject skipPayPanel;
    private GameObject payObj;  
    private void Awake()
    {
        // Every path below must match the canvas hierarchy. transform.Find returns null for a
        // missing child, and the following .gameObject or GetComponent access then throws.
        menuAnim = transform.Find("Menu").gameObject;
        gameOverAnim = transform.Find("GameOver/PlayerWon").gameObject;
        shopObj = transform.Find("Shop/Panel").gameObject;
        SettingsPanelObj = transform.Find("SettingsPanel").gameObject;
        pointerObj = transform.Find("ShowTipPanel/GuidPointer").gameObject;
        pointerText = transform.Find("ShowTipPanel/Text").gameObject;
        sevenSignPanel = transform.Find("SevenSignIn").gameObject;
        guidPanel = transform.Find("ShowTipPanel/GoodGuidPanel").gameObject;
        skipPayPanel = transform.Find("ShowTipPanel/SkipPanel").gameObject;
        payObj = transform.Find("Menu/SkipLevelPay").gameObject;

        pointText = gameOverAnim.transform.Find("Image/PointsText").GetComponent<Text>();
        overlvl= gameOverAnim.transform.Find("TopImage/TextNum").GetComponent<Text>();
        overlvlgo = gameOverAnim.transform.Find("TopImage/TextGo").GetComponent<Text>();
        colorImage = gameOverAnim.transform.Find("TopImage").GetComponent<Image>();
        winImage = gameOverAnim.transform.Find("Get5xBtn/Image/WinImage").GetComponent<Image>();

        startBgBtn = transform.Find("Menu/bg").gameObject;
        playTextBtn = transform.Find("Menu/Text").gameObject;
        setBtn = transform.Find("Menu/SetBtn/Image").GetComponent<Button>();
        shopBtn = transform.Find("Menu/ShopBtn").GetComponent<Button>();
        signBtn= transform.Find("Menu/SignButton").GetComponent<Button>();
        reStartBtn = transform.Find("Game/RestartBtn").GetComponent<Button>();
        collectBtn = transform.Find("GameOver/PlayerWon/CollectBtn").GetComponent<Button>();
        get5XBtn = transform.Find("GameOver/PlayerWon/Get5xBtn").GetComponent<Button>();
        shopBackBtn= transform.Find("Shop/Panel/BackBtn").GetComponent<Button>();
        addMoneyBtn = transform.Find("Shop/Panel/AddMoneyBtn").GetComponent<Button>();

        setPanel =transform.Find("Menu/SetBtn/SetPanel/Panel").gameObject;
        setSFXBtn= setPanel.transform.Find("SFX").GetComponent<Button>();
        musicBtn = setPanel.transform.Find("SoundSet").GetComponent<Button>();

        //兑换码面板
        redeemPanel = transform.Find("ConversionPanel").gameObject;
        tipText = transform.Find("ShowTipPanel/TextTips").gameObject;
        redeemBg = transform.Find("ConversionPanel/Panel").gameObject;
        duiHuanBtn= transform.Find("Menu/ConversionBtn").GetComponent<Button>();
        sureBtn = transform.Find("ConversionPanel/Panel/RedeemBtn").GetComponent<Button>();
        conversionBackBtn = transform.Find("ConversionPanel/Panel/ConversionBack").GetComponent<Button>();
        redeemInput= transform.Find("ConversionPanel/Panel/InputField").GetComponent<InputField>();
        redeemFile = PlayerPrefs.GetString("REDEEM", "npc");
        // Copies the first three characters of the stored string, so the stored value needs at
        // least three characters. Example: "nsc" means only the second family has been used.
        for (int i = 0; i < redeemType.Length; i++) redeemType[i] = redeemFile[i].ToString();

        //确认提示面板
        surePanel = transform.Find("SurePanel").gameObject;
        sureAdsBtn= surePanel.transform.Find("Image/YesButton").GetComponent<Button>();
        cancelBtn= surePanel.transform.Find("Image/NoBtn").gameObject;
        adsText= surePanel.transform.Find("Image/Text").GetComponent<Text>();

        // Pointer-down on either the menu background or the play text starts play, before any
        // click completes.
        GameTool.AddTriggersListener(startBgBtn, EventTriggerType.PointerDown, e =>
        {
            HideMenu();
        });
        GameTool.AddTriggersListener(playTextBtn, EventTriggerType.PointerDown, e =>
        {
            HideMenu();
        });

        setBtn.onClick.AddListener(SettingShow);
        shopBtn.onClick.AddListener(ShopShow);
        signBtn.onClick.AddListener(SignInput);
        reStartBtn.onClick.AddListener(RestartGame);
        collectBtn.onClick.AddListener(NextGame);
        get5XBtn.onClick.AddListener(GetX5Awards);
        shopBackBtn.onClick.AddListener(ShopShow);
        addMoneyBtn.onClick.AddListener(AdsAddMoney);
        setSFXBtn.onClick.AddListener(SetVoice);
        musicBtn.onClick.AddListener(SetMusicVoice);

        duiHuanBtn.onClick.AddListener(RedeemOpenBtnClick);
        sureBtn.onClick.AddListener(RedeemBtnClick);
        // The ConversionPanel root carries its own Button, so tapping outside the inner panel also
        // closes it.
        redeemPanel.transform.GetComponent<Button>().onClick.AddListener(RedeemPanelCloseClick);
        conversionBackBtn.onClick.AddListener(RedeemPanelCloseClick);

        sureAdsBtn.onClick.AddListener(SureAdsShow);
        cancelBtn.transform.GetComponent<Button>().onClick.AddListener(CancelSelect);
        isSetTrue = false;
        // Matches isSetTrue being false: the settings panel starts parked at y 315.
        setPanel.transform.localPosition = new Vector2(0, 315);

        // The paid level-skip entry is shown only on the "huawei" channel, and on that channel
        // earlier purchases are queried at startup.
        if (!TJApp.channel.Equals("huawei"))
        {
            payObj.SetActive(false);
        }
        else
        {
            ResetStoreState();
        }
        // The ad-for-money button is hidden when ads are off.
        if(!TJCfg.adOpen)
        {
            addMoneyBtn.transform.gameObject.SetActive(false);
        }
    }

    public void HideMenu()
    {
        menuAnim.SetActive(false);
        // DOKill stops the endless pointer tween that OnEnable starts before the pointer is
        // hidden.
        pointerObj.transform.DOKill();
        pointerObj.SetActive(false);
        pointerText.SetActive(false);
        // Setting the cutter's isMoving flag is what starts play once the menu closes.
        GameManager.Instance.cutter.isMoving = true;
        reStartBtn.transform.gameObject.SetActive(true);
        SoundManager.Instance.DigSound(true);
    }

    //包括声音和背景音乐的按钮
    void SettingShow()
    {
        // Each press flips the flag and tweens the panel between y 315 and y -315 over one second.
        if (isSetTrue)
        {
            isSetTrue = false;
            setPanel.transform.DOLocalMoveY(315, 1);
        }
        else
        {
            isSetTrue = true;
            setPanel.transform.DOLocalMoveY(-315, 1);
        }
        SoundManager.Instance.ClickSound();
    }

    //商店按钮
    void ShopShow()
    {
        // The shop back button uses this same handler, so a single toggle both opens and closes
        // the shop.
        if (shopObj.activeSelf)
        {
            shopObj.SetActive(false);
        }
        else
        {
            shopObj.SetActive(true);
        }
        SoundManager.Instance.ClickSound();
    }

    //显示签到界面
    void SignInput()
    {
        sevenSignPanel.SetActive(true);
        SoundManager.Instance.ClickSound();
    }

    void RestartGame()
    {
        // Stops every coroutine on this behaviour, including a pending DelayShowCancel.
        StopAllCoroutines();
        GameManager.Instance.reStartCount++;
        // Every third restart also calls AdManager.Instance.Normal after reloading. Example: the
        // counter goes 1 and 2 with a plain reload, then at 3 it resets to 0, reloads and calls
        // Normal.
        if (GameManager.Instance.reStartCount == 3)
        {
            GameManager.Instance.reStartCount = 0;
            GameManager.Instance.Reload();
            AdManager.Instance.Normal();
        }
        else
        {
            GameManager.Instance.Reload();
        }
        AdManager.Event("restart", "", "");
        SoundManager.Instance.ClickSound();
    }

    void NextGame()
    {
        SoundManager.Instance.ClickSound();
        // After a win, the collect button grants GetReward(1) and advances. After a loss, it is
        // relabelled as a retry: it restarts and adds 5 money.
        if (GameManager.Instance.gameIsWin)
        {
            GameManager.Instance.GetReward(1);
            GameManager.Instance.NextLevel();
            GameManager.Instance.AppreciateGuid();
        }
        else
        {
            RestartGame();
            GameManager.Instance.wallet.Money += 5;
            SoundManager.Instance.Diamond();
        }
    }

    void GetX5Awards()
    {
        SoundManager.Instance.ClickSound();
        if (GameManager.Instance.gameIsWin)
        {
            // The reward runs only in the ad callback. After a win it grants GetReward(3),
            // matching the label set in ShowOverPanel.
            AdManager.Instance.ShowRewardAD(() =>
            {
                GameManager.Instance.GetReward(3);
                GameManager.Instance.NextLevel();
            });
        }
        else
        {
            AdManager.Instance.ShowRewardAD(() =>
            {
                // After a loss, the ad skips the level. LastLevel is stored as level + 1 before
                // NextLevel, and 5 money is added.
                PlayerPrefs.SetInt("LastLevel", GameManager.Instance.level + 1);
                GameManager.Instance.NextLevel();
                GameManager.Instance.wallet.Money += 5;
                SoundManager.Instance.Diamond();
            });
            // The skip event is logged when the ad is requested, not when it completes.
            AdManager.Event("ad_skip", "", "");
        }
    }

    void AdsAddMoney()
    {
        // Money is added and saved only inside the ad callback. The analytics event and click
        // sound run at once.
        AdManager.Instance.ShowRewardAD(() =>{  GameManager.Instance.wallet.Money += 100;  GameManager.Instance.wallet.Save(); SoundManager.Instance.Diamond();});
        AdManager.Event("ad_money", "", "");
        SoundManager.Instance.ClickSound();
    }

    void SetVoice()
    {
        SoundManager.Instance.ClickSound();
        // "Sound" equal to 0 means on and 1 means off. The handler flips the stored value, shows
        // the matching On/Off child, and mirrors the result into IsOn.
        if (PlayerPrefs.GetInt("Sound", 0) == 1)
        {
            setSFXBtn.transform.Find("Off").gameObject.SetActive(false);
            setSFXBtn.transform.Find("On").gameObject.SetActive(true);
            PlayerPrefs.SetInt("Sound", 0);

        }
        else
        {
            setSFXBtn.transform.Find("Off").gameObject.SetActive(true);
            setSFXBtn.transform.Find("On").gameObject.SetActive(false);
            PlayerPrefs.SetInt("Sound", 1);
        }

        SoundManager.Instance.IsOn = PlayerPrefs.GetInt("Sound", 0) == 0;
    }

    void SetMusicVoice()
    {
        SoundManager.Instance.ClickSound();
        // Uses the same scheme as SetVoice, with key "MusicSound" and MusicisOn.
        if (PlayerPrefs.GetInt("MusicSound", 0) == 1)
        {
            musicBtn.transform.Find("Off").gameObject.SetActive(false);
            musicBtn.transform.Find("On").gameObject.SetActive(true);
            PlayerPrefs.SetInt("MusicSound", 0);

        }
        else
        {
            musicBtn.transform.Find("Off").gameObject.SetActive(true);
            musicBtn.transform.Find("On").gameObject.SetActive(false);
            PlayerPrefs.SetInt("MusicSound", 1);
        }
        SoundManager.Instance.MusicisOn = PlayerPrefs.GetInt("MusicSound", 0) == 0;
    }

    private void OnEnable()
    {
        // Registers itself as GameManager.nowUI. The OnWin subscription here is removed in
        // OnDisable, so each enable holds exactly one subscription.
        GameManager.Instance.nowUI = this;
        GameManager.OnWin += ShowOverPanel;//死亡后调用显示结束界面
        pointerObj.SetActive(true);
        pointerText.SetActive(true);
        // SetLoops(-1) repeats the pointer move forever, until HideMenu kills the tween.
        pointerObj.transform.DOLocalMoveY(-100, 1.4f).SetLoops(-1);
    }

    private void OnDisable()
    {
        GameManager.OnWin -= ShowOverPanel;
    }

    /// <summary>
    /// The button labels, result text and top sprite depend on gameIsWin. The sprites "Red" and
    /// "Grey" are loaded from Resources. The points always appear as "+" plus the value, for
    /// example "+25".
    /// </summary>
    void ShowOverPanel(int points)
    {
        gameOverAnim.SetActive(true);
        if (GameManager.Instance.gameIsWin)
        {
            get5XBtn.transform.Find("Image/Text").GetComponent<Text>().text = "三倍领取";
            collectBtn.transform.Find("Text").GetComponent<Text>().text = "领取";
            overlvl.text = GameManager.Instance.level + "";
            overlvlgo.text = "通关";
            winImage.transform.gameObject.SetActive(true);
            colorImage.sprite = Resources.Load<Sprite>("Red");
        }
        else
        {
            get5XBtn.transform.Find("Image/Text").GetComponent<Text>().text = "跳过本关";
            collectBtn.transform.Find("Text").GetComponent<Text>().text = "重来";
            overlvl.text = GameManager.Instance.level + "";
            overlvlgo.text = "失败";
            winImage.transform.gameObject.SetActive(false);
            colorImage.sprite = Resources.Load<Sprite>("Grey");
        }
        if (TJCfg.adOpen)
        {
            get5XBtn.gameObject.SetActive(true);
        }
        else
        {
            get5XBtn.gameObject.SetActive(false);
        }
        pointText.text = "+" + points;
    }

    //闪烁动态提示文字
    public void ShowText(string text)
    {
        // Each call clones the tipText template under the same parent and leaves the template
        // untouched. Every clone floats to y 200 over one second and then destroys itself, so
        // several tips can overlap.
        GameObject tipObj = Instantiate(tipText);
        tipObj.transform.GetComponent<Text>().text = text;
        tipObj.transform.SetParent(tipText.transform.parent, false);
        tipObj.transform.DOLocalMoveY(200f, 1f).OnComplete(() =>
        {
            Destroy(tipObj);
        }); ;
        tipObj.SetActive(true);
    }

    //显示提示条
    public void ShowSurePanel(string str,Action action = null,bool isShowCancle =false)
    {
        // The action from the previous call is replaced. Omitting it sets the action to null, so
        // Yes only closes the panel.
        sureAction = action;
        surePanel.SetActive(true);
        // Moves the panel to the last sibling, which makes Unity UI draw it over its siblings.
        surePanel.transform.SetAsLastSibling();
        cancelBtn.SetActive(false);
        adsText.text = str;
        // Stops the delay left from an earlier call so its timer can't reveal Cancel on this
        // prompt. Cancel appears only after 2 seconds, and only when isShowCancle is true.
        StopCoroutine("DelayShowCancel");
        if(isShowCancle)
        {
            StartCoroutine("DelayShowCancel");
        }
    }
    //显示取消按钮
    IEnumerator DelayShowCancel()
    {
        yield return new WaitForSeconds(2f);
        cancelBtn.SetActive(true);
    }
    //取消按钮
    void CancelSelect()
    {
        surePanel.SetActive(false);
        SoundManager.Instance.ClickSound();
    }
    void SureAdsShow()
    {
        // The stored action runs before the panel hides. It stays stored until the next
        // ShowSurePanel call.
        if (sureAction != null)
        {
            sureAction();
        }
        surePanel.SetActive(false);
        SoundManager.Instance.ClickSound();
    }

    /// <summary>
    /// 兑换码验证
    /// </summary>
    /// <param name="codeStr">兑换码</param>
    /// <returns></returns>
    public bool RedeemCode(string codeStr)
    {
        // A valid code has 11 characters: a 5-letter prefix followed by 6 digits. Example:
        // "ACSGW000123" splits into "ACSGW" and 123.
        if (codeStr == "")
        {
            ShowText("兑换码不能为空");
            return false;
        }
        if (codeStr.Length != 11)
        {
            ShowText("无效的兑换码");
            return false;
        }
        string titleStr = codeStr.Substring(0, 5);
        string numStr = codeStr.Substring(5, 6);
        Debug.Log(numStr);
        int number;
       
        if (!int.TryParse(numStr,out number))
        {
            ShowText("无效的兑换码");
            return false;
        }
        number = int.Parse(numStr);

        if (titleStr == "ACSGW")
        {
            if (number >= 1 && number <= 999999)
            {
                // A family whose letter is already "s" rejects every further code with the expired
                // message. Success is written to PlayerPrefs straight away.
                if (redeemType[0] == "n")
                {
                    redeemRewardType = 1;
                    ShowText("恭喜获得100技能点");
                    redeemType[0] = "s";
                    PlayerPrefs.SetString("REDEEM", redeemType[0] + redeemType[1] + redeemType[2]);
                    return true;
                }
                else
                {
                    ShowText("该兑换码已失效");
                    return false;
                }
            }
        }
        else if (titleStr == "BCSGW")
        {
            if (number >= 1 && number <= 999999)
            {
                if (redeemType[1] == "p")
                {
                    redeemRewardType = 1;
                    ShowText("恭喜获得50000起始资金");
                    redeemType[1] = "s";
                    PlayerPrefs.SetString("REDEEM", redeemType[0] + redeemType[1] + redeemType[2]);
                    return true;
                }
                else
                {
                    ShowText("该兑换码已失效");
                    return false;
                }
            }
        }
        else if (titleStr == "CCSGW")
        {
            if (number >= 1 && number <= 999999)
            {
                if (redeemType[2] == "c")
                {
                    redeemRewardType = 1;
                    ShowText("恭喜获得与世无争成就、200000起始资金");
                    // This family also sets the "Achievement1008" flag to 1.
                    if (PlayerPrefs.GetInt("Achievement" + 1008, 0) == 0)
                    {
                        PlayerPrefs.SetInt("Achievement" + 1008, 1);
                    }
                    redeemType[2] = "s";
                    PlayerPrefs.SetString("REDEEM", redeemType[0] + redeemType[1] + redeemType[2]);
                    return true;
                }
                else
                {
                    ShowText("该兑换码已失效");
                    return false;
                }
            }
        }
        else
        {
            ShowText("无效的兑换码");
            return false;
        }
        // Reached when a known prefix carries a number outside 1 to 999999, such as "000000".
        ShowText("无效的兑换码");
        return false;
    }

    public void RedeemOpenBtnClick()
    {
        redeemInput.text = "";
        // The inner panel starts at scale zero and pops to full size with OutBack over 0.2
        // seconds.
        redeemBg.transform.localScale = Vector3.zero;
        redeemPanel.SetActive(true);
        redeemBg.transform.DOScale(1, 0.2f).SetEase(Ease.OutBack).OnComplete(() => { });
        SoundManager.Instance.ClickSound();
    }

    public void RedeemBtnClick()
    {
        Debug.Log(redeemInput.text  );
        if (RedeemCode(redeemInput.text))
        {
            if (redeemRewardType == 1)
            {
                // The currency effect plays at the inner panel's position, and only on success.
                // The click sound plays either way.
                CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.coin, 100,redeemBg.transform.position, 0f);
            }
            else
            {
                CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.diamond, 100, redeemBg.transform.position, 0f);
            }
        }
        SoundManager.Instance.ClickSound();
    }


    public void RedeemPanelCloseClick()
    {
        // The panel stays active while it shrinks and is deactivated only in OnComplete, so the
        // close animation stays visible.
        redeemBg.transform.DOScale(0f, 0.2f).SetEase(Ease.InBack).OnComplete(() =>
        {
            redeemPanel.SetActive(false);
        });
        SoundManager.Instance.ClickSound();
    }

    public void ResetStoreState()
    {
        Debug.Log("验证支付状态21" + TJApp.channel);
        var param = new TJIap.Param();
        // Registers the end-event callback before QueryAll starts the query. Each returned record
        // whose product name matches the level-skip item advances the level, stores LastLevel as
        // level + 1, shows a toast, and is passed to Consume.
        param.cbi.Add(TJ.DevKit.EventType.结束, (List<TJ.IAP.Param> list) =>
        {
            Debug.Log("验证支付状态22" + TJApp.channel + "-" + list.Count);
            foreach (var record in list)
            {
                Debug.Log("恢复购买：" + record.product.id + "商品：" + record.product.name);
                if (record.product.name.Equals("1元跳关"))
                {
                    PlayerPrefs.SetInt("LastLevel", GameManager.Instance.level + 1);
                    GameManager.Instance.NextLevel();
                    TJApp.ShowToast("购买成功");
                    TJ.IAP.Api.Consume(record);
                }
            }
        });
        Debug.Log("验证支付状态23" + TJApp.channel);
        TJIap.QueryAll(param);
    }
}

public static class GameTool
{
    /// <summary>
    /// An extension method that reuses the object's EventTrigger or adds one. Each call appends a
    /// new entry, so registering the same event twice fires the action twice.
    /// </summary>
    public static EventTrigger AddTriggersListener(this GameObject obj, EventTriggerType eventTriggerType, UnityEngine.Events.UnityAction<BaseEventData> action)
    {
        EventTrigger trigger = obj.GetComponent<EventTrigger>();
        if (trigger == null)
        {
            trigger = obj.AddComponent<EventTrigger>();
        }
        // An empty trigger list is replaced with a fresh one, while a non-empty list is kept and
        // appended to.
        if (trigger.triggers.Count == 0)
        {
            trigger.triggers = new List<EventTrigger.Entry>();
        }
        //事件类型
        var entry = new EventTrigger.Entry() { eventID = eventTriggerType };
        //委托事件
        entry.callback.AddListener(action);
        trigger.triggers.Add(entry);
        return trigger;
    }
}
