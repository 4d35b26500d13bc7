/*
 * Runs a seven-day sign-in panel whose progress lives in PlayerPrefs: SignNum counts the days
 * already claimed, and showRateDay stores the day of month of the last claim. Each time the panel
 * is enabled it clones seven day cells from a template and wraps them in SignItem objects. Each
 * time it is disabled it destroys those clones, so the cells always reflect the stored progress.
 * The single and ad-doubled buttons both send the claim to the next unclaimed cell's GetAwards,
 * which checks the order and the date before paying out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class SevenSignManager : MonoBehaviour
{
    /// <summary>
    /// One entry per day, where day n sits at index n - 1. SignItem.GridGrey reads this list
    /// through GameManager, which is why it is public.
    /// </summary>
    public List<SignItem> signs = new List<SignItem>();
    private Button doubleBtn;
    private Button singleBtn;
    private Button backBtn;
    private GameObject itemObj;
    private GameObject itemPanel;
    private int signDayNum;
    private void Awake()
    {
        itemObj = transform.Find("Image/Content/DayItem").gameObject;
        itemPanel = transform.Find("Image/Content").gameObject;
        doubleBtn = transform.Find("Image/DoubleSignBtn").GetComponent<Button>();
        singleBtn = transform.Find("Image/SginBtn").GetComponent<Button>();
        backBtn = transform.Find("Image/BackBtn").GetComponent<Button>();
        doubleBtn.onClick.AddListener(DoubleSign);
        singleBtn.onClick.AddListener(SingleSign);
        backBtn.onClick.AddListener(BackInput);
        // SignItem.GridGrey reaches the signs list through this reference.
        GameManager.Instance.sevenManager = this;
    }
    void OnEnable()
    {
        // After a full week, progress restarts at zero only once the day of month differs from the
        // last claim, so on the day of the seventh claim all seven cells still show as signed.
        if (PlayerPrefs.GetInt("SignNum", 0) == 7)
        {
            if (DateTime.Now.Day != PlayerPrefs.GetInt("showRateDay", -1))
            {
                PlayerPrefs.SetInt("SignNum", 0);
            }
        }
        signDayNum = PlayerPrefs.GetInt("SignNum", 0);
        signs.Clear();
        // Builds days 1 to 7. A day counts as signed when its number is at most SignNum; for
        // example, SignNum 3 marks days 1–3 signed and leaves days 4–7 open.
        for (int i = 1; i < 8; i++)
        {
            GameObject itemGo = Instantiate(itemObj);
            itemGo.transform.SetParent(itemPanel.transform);
            itemGo.transform.localScale = Vector3.one;
            itemGo.SetActive(true);
            SignItem item = new SignItem();
            if (signDayNum < i)
            {
                item.Init(itemGo, i);
            }
            else
            {
                item.Init(itemGo, i, true);
            }
            signs.Add(item);
        }
        // The doubled claim depends on a reward ad, so its button is hidden when ads are off.
        if (!TJCfg.adOpen)
        {
            doubleBtn.gameObject.SetActive(false);
        }
    }
    private void DoubleSign()
    {
        // The claim runs only inside the reward callback, and SignNum is read at that point so the
        // index matches the stored progress.
        AdManager.Instance.ShowRewardAD(() =>
        {
            signDayNum = PlayerPrefs.GetInt("SignNum", 0);
            // SignNum 7 means the week is complete, and signs[7] would be out of range.
            if (signDayNum >= signs.Count)
            {
                GameManager.Instance.nowUI.ShowText("今日已签到");
                return;
            }
            // signs[SignNum] is the next day to claim; for example, SignNum 2 selects day 3.
            signs[signDayNum].multiplyNum = 2;
            signs[signDayNum].GetAwards();
        });
    }
    private void SingleSign()
    {
        signDayNum = PlayerPrefs.GetInt("SignNum", 0);
        if (signDayNum >= signs.Count)
        {
            GameManager.Instance.nowUI.ShowText("今日已签到");
            return;
        }
        signs[signDayNum].GetAwards();
    }
    private void BackInput()
    {
        SoundManager.Instance.ClickSound();
        gameObject.SetActive(false);
    }
    /// <summary>
    /// Destroying the clones lets OnEnable rebuild from the current PlayerPrefs. The template
    /// itemObj itself is kept.
    /// </summary>
    private void OnDisable()
    {
        foreach (var item in signs)
        {
            Destroy(item.signObj);
        }
        signs.Clear();
    }

    public class SignItem
    {
        private Button itemBtn;
        public Image imageBg;
        private Text dayText;
        private Text signText;
        private GameObject signedMark;
        public GameObject signObj;
        private bool isSigned;
        private int dayNum;
        /// <summary>
        /// Reward multiplier used by GetAwards. DoubleSign sets it to 2 before claiming.
        /// </summary>
        public int multiplyNum = 1;

        public void Init(GameObject obj, int day, bool isSign = false)
        {
            signObj = obj;
            dayNum = day;
            isSigned = isSign;
            itemBtn = signObj.transform.GetComponent<Button>();
            imageBg = signObj.transform.Find("Image").GetComponent<Image>();
            dayText = signObj.transform.Find("Image/DayImage/DayText").GetComponent<Text>();
            signText = signObj.transform.Find("Image/Text").GetComponent<Text>();
            signedMark = signObj.transform.Find("DayDown").gameObject;
            itemBtn.onClick.AddListener(InputDown);
            ShowSign();
        }
        /// <summary>
        /// Clicking a cell only changes the highlight: every cell turns grey, then this one turns
        /// green. Claiming is done through the panel buttons.
        /// </summary>
        private void InputDown()
        {
            SoundManager.Instance.ClickSound();
            if (isSigned)
            {
                GameManager.Instance.nowUI.ShowText("今日已签到");
                return;
            }
            GridGrey();
            imageBg.sprite = Resources.Load<Sprite>("GreenGrid");
        }
        private void ShowSign()
        {
            dayText.text = "第 " + dayNum + " 天";
            // Uses the same reward formula as GetAwards before the multiplier is applied: day 1
            // gives 60 and day 7 gives 120.
            signText.text = (dayNum * 10 + 50).ToString();
            imageBg.sprite = Resources.Load<Sprite>("GreyGrid");
            signedMark.transform.gameObject.SetActive(isSigned);
        }
        public void GetAwards()
        {
            if (isSigned)
            {
                GameManager.Instance.nowUI.ShowText("今日已签到");
                return;
            }
            // Only the day right after the stored count can be claimed, and only when today's day
            // of month differs from the last claim's. For example, with SignNum 2 on a new day,
            // day 3 pays (3*10+50)*2 = 160 when doubled.
            if (PlayerPrefs.GetInt("SignNum", 0) + 1 == dayNum)
            {
                if (DateTime.Now.Day != PlayerPrefs.GetInt("showRateDay", -1))
                {
                    PlayerPrefs.SetInt("SignNum", dayNum);
                    PlayerPrefs.SetInt("showRateDay", DateTime.Now.Day);
                    isSigned = true;
                    ShowSign();
                    GameManager.Instance.wallet.Money += (dayNum * 10 + 50) * multiplyNum;
                    GameManager.Instance.nowUI.ShowText("签到成功\n+<color=#F13D3D>" + (dayNum * 10 + 50) * multiplyNum + "钻</color>");
                    // Separate analytics events tell plain claims apart from ad-doubled claims.
                    if (multiplyNum == 1)
                    {
                        AdManager.Event("sign");
                    }
                    else
                    {
                        AdManager.Event("ad_sign");
                    }
                    SoundManager.Instance.Diamond();
                }
                else
                {
                    GameManager.Instance.nowUI.ShowText("今日已签到");
                }
            }
            else
            {
                GameManager.Instance.nowUI.ShowText("今日已签到");
            }
        }
        private void GridGrey()
        {
            foreach (var item in GameManager.Instance.sevenManager.signs)
            {
                item.imageBg.sprite = Resources.Load<Sprite>("GreyGrid");
            }
        }
    }
}
