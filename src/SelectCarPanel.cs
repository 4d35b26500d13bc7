/*
 * Presents a horizontal strip of 50 car items, one per car ID, and lets the player pick an
 * unlocked one. Init places item i at x = 540 + (i-1)*350 inside content, so the list index is car
 * ID minus 1. OnEnable scrolls content to the current car and enlarges it. After each mouse
 * release, UpdateDisplay snaps content to the nearest item and enlarges that one. UpdateCarInfo
 * then shows the level and control stat and sets the lock text, in-use text and select button, and
 * SelectBtnClick passes the chosen CarItem to GameController.UpdateCarPreview.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 选车面板
/// </summary>
public class SelectCarPanel : BasePanel
{
    #region 属性

    private UIManager uiMng;

    /// <summary>
    /// Both managers are fetched on first read and cached.
    /// </summary>
    public UIManager UIMng
    {
        get
        {
            if (uiMng == null)
            {
                uiMng = UIManager.Instance;
            }

            return uiMng;
        }
    }

    private SlotManager slotMng;

    public SlotManager SlotMng
    {
        get
        {
            if (slotMng == null)
            {
                slotMng = SlotManager.Instance;
            }

            return slotMng;
        }
    }

    #endregion

    #region 字段

    public Image PanelBg;
    public RectTransform panel;
    public Button closeBtn;

    /// <summary>
    /// 车item复制
    /// </summary>
    public GameObject itemCopy;

    /// <summary>
    /// 放item容器
    /// </summary>
    public RectTransform content;

    /// <summary>
    /// 保存车的等级
    /// </summary>
    public List<SelectItem> itemList = new List<SelectItem>();
    /// <summary>
    /// 车等级显示
    /// </summary>
    public Text carLeveTxt;
    /// <summary>
    /// 车的属性
    /// </summary>
    public Text infoTxt;
    /// <summary>
    /// 车选择条件达成与否控制
    /// </summary>
    public Text conditionTxt;
    /// <summary>
    /// 使用中的表示控制
    /// </summary>
    public Text currentUsedTxt;
    /// <summary>
    /// 车选择按钮
    /// </summary>
    public Button selectBtn;
    /// <summary>
    /// 当前展示车index
    /// </summary>
    private int currentCarIndex;


    #endregion

    private void Awake()
    {
        Init();
        closeBtn.onClick.AddListener(CloseBtnClick);
        selectBtn.onClick.AddListener(SelectBtnClick);
    }

    private void OnEnable()
    {
        int carId = GameController.Instance.currentCarId;
        // Content is shifted by the negative of the item's x position. Example: carId 3 gives
        // -(540 + 2*350) = -1240.
        float moveDis = -(540 + (carId - 1) * 350);

        // Shrinks the item enlarged last time first; currentCarIndex keeps its value between
        // openings and starts at 0.
        itemList[currentCarIndex].transform.localScale = Vector3.one;
        currentCarIndex = carId - 1;
        content.anchoredPosition = new Vector2(moveDis, content.anchoredPosition.y);

        itemList[currentCarIndex].transform.localScale = Vector3.one * 1.5f;
        UpdateCarInfo();
    }

    private void Update()
    {
        // Any left-button release, anywhere on screen, triggers snapping while this panel is
        // active.
        if (Input.GetMouseButtonUp(0))
        {
            UpdateDisplay();
        }
    }


    public override void OnEnter()
    {
        this.gameObject.SetActive(true);
        // Background alpha starts at 0 and fades to 0.9 while the panel scales up from zero.
        PanelBg.color = new Color(0.098f, 0.098f, 0.098f, 0);
        panel.localScale = Vector3.zero;
        
        PanelBg.DOFade(0.9f, .2f);
        panel.DOScale(1, 0.2f).SetEase(Ease.OutBack).SetUpdate(true).OnComplete(() =>
        {
        });

        MrAdManager.Instance.ShowBanner();
    }

    public override void OnExit()
    {
        PanelBg.DOFade(0, .2f);
        panel.DOScale(0, 0.2f).SetEase(Ease.InBack).SetUpdate(true).OnComplete(() =>
        {
            this.gameObject.SetActive(false);
        });

        MrAdManager.Instance.CloseBanner();
    }

    /// <summary>
    /// 初始化创建车试图
    /// </summary>
    void Init()
    {
        itemList.Clear();
        // Creates IDs 1 to 50. Items are marked unlocked by comparing with maxCarLevel at Awake
        // time; later unlocks go through UnlockCar.
        for (int i = 1; i < 51; i++)
        {
            SelectItem itemObj = Instantiate(itemCopy).GetComponent<SelectItem>();
            itemObj.transform.SetParent(content, false);
            CarItem carItem = SlotMng.GetCarItemById(i);
            itemObj.SetItem(Resources.Load<Sprite>(carItem.SpritePath), i <= GameData.Instance.maxCarLevel, new Vector2(540 + (i - 1) * 350, 0), carItem);

            itemList.Add(itemObj);
        }
    }

    /// <summary>
    /// 更新车item显示
    /// </summary>
    void UpdateDisplay()
    {
        // At or right of x 0, the first item is chosen without a snap tween.
        if (content.anchoredPosition.x >= 0)
        {
            itemList[currentCarIndex].transform.localScale = Vector3.one;
            itemList[0].transform.localScale = Vector3.one * 1.5f;
            currentCarIndex = 0;
        }
        else
        {
            itemList[currentCarIndex].transform.localScale = Vector3.one;
            // rate counts item widths moved past the first item, and a fraction of 0.5 or more
            // rounds up. Example: x = -1100 gives 560/350 = 1.6, floor 1, fraction 0.6, so index
            // 2.
            float rate = -(content.anchoredPosition.x + 540) / 350;
            var floor = Mathf.Floor(rate);
            if (rate - floor >= 0.5f)
            {
                currentCarIndex = (int) floor + 1;
            }
            else
            {
                currentCarIndex = (int) floor;
            }
            // Dragging past either end clamps the index to the 50 items; content then tweens to
            // that item's position.
            currentCarIndex = Mathf.Clamp(currentCarIndex, 0, 49);
            content.DOAnchorPosX(-(540 + currentCarIndex * 350), 0.2f);
            itemList[currentCarIndex].transform.localScale = Vector3.one * 1.5f;
        }

        UpdateCarInfo();
    }

    /// <summary>
    /// 更新车的基本信息
    /// </summary>
    void UpdateCarInfo()
    {
        CarItem carInfo = itemList[currentCarIndex].carItem;
        carLeveTxt.text = "Lv." + carInfo.ID;
        infoTxt.text = "操控+" + carInfo.desccontrol;
        // Locked car: the condition text shows and selection is disabled. The car in use:
        // selection is disabled and the in-use text shows.
        if (carInfo.ID > GameData.Instance.maxCarLevel)
        {
            conditionTxt.enabled = true;
            selectBtn.interactable = false;
            currentUsedTxt.enabled = false;
        }
        else
        {
            conditionTxt.enabled = false;
            if (carInfo.ID == GameController.Instance.currentCarId)
            {
                selectBtn.interactable = false;
                currentUsedTxt.enabled = true;
            }
            else
            {
                selectBtn.interactable = true;
                conditionTxt.enabled = false;
                currentUsedTxt.enabled = false;
            }
        }
    }

    /// <summary>
    /// 解锁车辆
    /// </summary>
    public void UnlockCar(int carId)
    {
        // carId is 1-based, matching the list layout built in Init.
        itemList[carId - 1].UnLockCar();
    }


    #region 事件

    void CloseBtnClick()
    {
        OnExit();
    }


    public void SelectBtnClick()
    {
        CarItem carInfo = itemList[currentCarIndex].carItem;
        GameController.Instance.UpdateCarPreview(carInfo);
    }

    #endregion
}
