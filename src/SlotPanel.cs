/*
 * Manages a board of up to 12 slots that hold cars or boxes. It spawns and lays out slot objects,
 * finds empty, occupied and matching slots, places new cars and boxes, and drives a few visual
 * effects. Awake registers repeating timers that drop boxes into random empty slots, and Start
 * adds a paid-package timer when the VIP flag is open. Other code reaches it through the static
 * Instance. Most placement methods scan slotList, pick a target, call the slot's AddBox or
 * CreateCarItem, then broadcast the new total output through "event_outputspeed". Slot order in
 * slotList fixes both grid position and scan order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;



public class SlotPanel : MonoBehaviour
{

    /// <summary>
    /// Singleton reference assigned in Awake; the last SlotPanel to wake replaces any earlier one.
    /// </summary>
    public static SlotPanel Instance;
    /// <summary>
    /// Order matters here: the spawn methods position slots by index, and FindEmptySlot returns
    /// them in this order, so CreateCarItemGuide fills the first-listed empty slot.
    /// </summary>
    public List<Slot> slotList;
    public GameObject slotPrefab;
    public GameObject effObj;
    public CanvasGroup trashObj;
    public Sprite[] slotBoxSprites;
    public ParticleSystem[] trashPs;

    public Animation spriteAnim;
    private Image spriteLeft;
    private Image spriteRight;

    private RectTransform spriteLeftRecttrans;
    private RectTransform spriteRightRecttrans;

    /// <summary>
    /// Holds the slots highlighted by FindSelectSameSlot so that StopAnimSelectSameSlot can later
    /// stop exactly that set.
    /// </summary>
    private List<Slot> sameNotSelfSlots = new List<Slot>();

    /// <summary>
    /// Written only by UpdateOutputSpeed, which rebuilds it on every call.
    /// </summary>
    private List<Slot> notEmptySlotList = null;

    private void Awake()
    {
        Instance = this;
        // spriteAnim needs at least two children that carry an Image. The first is used as the
        // left half and the second as the right, and PlaySpriteAnim gives both the same sprite.
        spriteLeft = spriteAnim.transform.GetChild(0).GetComponent<Image>();
        spriteRight = spriteAnim.transform.GetChild(1).GetComponent<Image>();
        spriteLeftRecttrans = spriteLeft.GetComponent<RectTransform>();
        spriteRightRecttrans = spriteRight.GetComponent<RectTransform>();

        // hasInited is static, so its value is shared across panel instances; the GameData panel
        // setup runs only while it is false.
        if (!hasInited) {
            GameData.Instance.InitSlotPanel();
        }

        // Every 20 seconds a type 1 box is dropped into a random empty slot; RandomCreateBox does
        // nothing while the highest car level is 1.
        TimerManager.AddTimerRepeat("RandomCreateBox",20,(object[] args)=>
        {
            RandomCreateBox();
        });

        // Every 190 seconds a type 5 box is dropped, under the same level rule.
        TimerManager.AddTimerRepeat("SuperSupply", 190, (object[] args) => {
            SuperSupplyCreateBox();
        });
    }
    public static bool hasInited = false;
    // Use this for initialization
    void Start()
    {
       // The package timer is registered only if the VIP flag is open when Start runs; nothing
       // here adds it if the flag changes later.
       if (HuaWeiVipController.ins.IsOpenVIP)
        {
            TimerManager.AddTimerRepeat("PayPackage",300, (object[] args) => {
                PayPackage();
            });
        }
    }

    public Slot currentCreateSlot;
    /// <summary>
    /// 有空位时立刻投放，之后每0.2s检查一次，直到免费车辆全部投放完
    /// </summary>
    public void StartCheckADCar(int boxType = 1)
    {
        // Each tick places as many free cars as the empty slots allow and subtracts them from
        // freeCarCount; the timer destroys itself once the remainder fits. Example: freeCarCount 5
        // with 3 empty slots places 3 and leaves 2, then the next tick with 2 empty slots places
        // both, sets the count to 0 and stops. If freeCarCount is already 0 and any slot is empty,
        // the first branch runs with nothing to place and stops the timer.
        TimerManager.AddTimerRepeat("CheckADCar",0.2f,(object[] args)=>
        {
            var emptySlot = FindEmptySlot();
            if (emptySlot.Count > 0)
            {
                if (emptySlot.Count >= GameController.Instance.freeCarCount)
                {
                    for (int i=0;i<GameController.Instance.freeCarCount;i++)
                    {
                        emptySlot[i].AddBox(boxType);
                    }
                    GameController.Instance.freeCarCount = 0;
                    TimerManager.Destroy("CheckADCar");
                }
                else
                {
                    for (int i = 0; i < emptySlot.Count; i++)
                    {
                        emptySlot[i].AddBox(boxType);
                    }
                    GameController.Instance.freeCarCount -= emptySlot.Count;
                }
            }
        });
    }

    // Update is called once per frame
    void Update()
    {
        // Keyboard shortcuts: K adds a slot with the 0.8-scale layout, C creates a car and B drops
        // a box.
        if (Input.GetKeyDown(KeyCode.K))
        {
           
            SpawnNewSlotPro();
        }

        if (Input.GetKeyDown(KeyCode.C))
        {
            RandomCreateCarItem();
        }
        
        if (Input.GetKeyDown(KeyCode.B))
        {
            RandomCreateBox();
        }
    }

    /// <summary>
    /// 随机空位生成宝箱
    /// </summary>
    private void RandomCreateBox()
    {
        // maxCarLevel 1 suppresses random boxes, as it also does for packages and super supply.
        if (GameData.Instance.maxCarLevel == 1)
        {
            return;
        }
        var list = FindEmptySlot();
        if (list.Count > 0)
        {
            list[UnityEngine.Random.Range(0, list.Count)].AddBox(1);
        }
    }

    /// <summary>
    /// 礼包间歇性投放
    /// </summary>
    private void PayPackage()
    {
        if (GameData.Instance.maxCarLevel == 1)
        {
            return;
        }
        // Unity names an instantiated prefab with a "(Clone)" suffix, so this skips the drop while
        // an instantiated shop panel is active.
        if(GameObject.Find("ShopPanel(Clone)") != null && GameObject.Find("ShopPanel(Clone)").activeSelf==true)
        {
            return;
        }
        var list = FindEmptySlot();
        if (list.Count > 0)
        {
            // Random.Range with ints excludes the upper bound, so i runs from 0 to 99. That gives
            // box 6 a 50% chance, box 7 30% (50–79), box 8 15% (80–94) and box 9 5% (95–99).
            int i = UnityEngine.Random.Range(0, 100);
            if (i < 50)
            {
                list[UnityEngine.Random.Range(0, list.Count)].AddBox(6);
            }
            else if (i < 80)
            {
                list[UnityEngine.Random.Range(0, list.Count)].AddBox(7);
            }
            else if (i < 95)
            {
                list[UnityEngine.Random.Range(0, list.Count)].AddBox(8);
            }
            else
            {
                list[UnityEngine.Random.Range(0, list.Count)].AddBox(9);
            }
        }
    }

    /// <summary>
    /// 超强补给投放
    /// </summary>
    private void SuperSupplyCreateBox()
    {
        if (GameData.Instance.maxCarLevel == 1)
        {
            return;
        }
        var list = FindEmptySlot();
        if (list.Count > 0)
        {
            list[UnityEngine.Random.Range(0, list.Count)].AddBox(5);
        }
    }
    /// <summary>
    /// Picks a random empty slot. If more than one slot is empty, it creates the car with the
    /// highest ID found on the board; if exactly one is empty, it copies the car from a random
    /// occupied slot. A board with no empty slot gets a tip message instead.
    /// </summary>
    void RandomCreateCarItem()
    {
        var list = FindEmptySlot();
        if (list.Count > 0)
        {
            int index = UnityEngine.Random.Range(0, list.Count);

            var notEmptyList = FindNotEmptySlot();
            if (list.Count > 1)
            {
                Debug.Log(notEmptyList.Count);
                // FindMaxIdInNotEmptySlot falls back to 1 when no occupied slot holds a car.
                int maxId = FindMaxIdInNotEmptySlot();
                CarItem item = SlotManager.Instance.GetCarItemById(maxId);
                list[index].CreateCarItem(item);
            }
            else
            {
                int copyIndex = UnityEngine.Random.Range(0, notEmptyList.Count);
                CarItem item = SlotManager.Instance.GetCarItemById(notEmptyList[copyIndex].carItemUI.item.ID);
                list[index].CreateCarItem(item);
            }

            // Listeners receive the summed per-second gold of all occupied slots, counted after
            // the new car is placed.
            GameController.EventDispatcher.DispatchEvent("event_outputspeed",this.UpdateOutputSpeed());
        }
        else
        {
            TipManager.ins.ShowText("没有多余空位");
        }
    }

    /// <summary>
    /// Places the car with the given ID in a random empty slot and records that slot in
    /// currentCreateSlot so the caller can reach it. Returns false and shows a tip when the board
    /// is full.
    /// </summary>
    public bool CreateCarItemByID(int id)
    {
        var list = FindEmptySlot();
        if (list.Count > 0)
        {
            int index = UnityEngine.Random.Range(0, list.Count);
            var notEmptyList = FindNotEmptySlot();
            if (list.Count > 0)
            {
                CarItem item = SlotManager.Instance.GetCarItemById(id);
                list[index].CreateCarItem(item);
                currentCreateSlot = list[index];
            }
               
            GameController.EventDispatcher.DispatchEvent("event_outputspeed",this.UpdateOutputSpeed());
            return true;
        }
        else
        {
            TipManager.ins.ShowText("没有多余空位");
            Debug.Log("");
            return false;
        }
    }


    public bool CheckHaveEmpty()
    {
        return FindEmptySlot().Count > 0;
    }

    /// <summary>
    /// Unlike CreateCarItemByID, placement is deterministic: the car goes to the first empty slot
    /// in slotList order.
    /// </summary>
    public bool CreateCarItemGuide(int id)
    {
        var list = FindEmptySlot();
        if (list.Count > 0)
        {
            if (list.Count > 0)
            {
                CarItem item = SlotManager.Instance.GetCarItemById(id);
                list[0].CreateCarItem(item);
            }

            GameController.EventDispatcher.DispatchEvent("event_outputspeed", this.UpdateOutputSpeed());
            return true;
        }
        else
        {
            TipManager.ins.ShowText("没有多余空位");
            Debug.Log("");
            return false;
        }
    }

    /// <summary>
    /// 找出所有空位
    /// </summary>
    /// <returns></returns>
    public List<Slot> FindEmptySlot()
    {
        List<Slot> list = new List<Slot>();
        foreach (var slot in slotList)
        {
            if (slot.isEmpty())
            {
                list.Add(slot);
            }
        }
        return list;
    }

    /// <summary>
    /// Gives the same answer as CheckHaveEmpty, but stops at the first empty slot without building
    /// a list.
    /// </summary>
    public bool IsHaveEmptySlot()
    {
        foreach (var slot in slotList)
        {
            if (slot.isEmpty())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the occupied slot with the lowest car ID that is not above 50; because the test uses
    /// &lt;=, a later slot wins ties. At least one slot must be occupied, since list[0] is read
    /// first. If no car ID is 50 or less, the first occupied slot is returned.
    /// </summary>
    public Slot FindMinCarSlot()
    {
        List<Slot> list = FindNotEmptySlot();
        int MinId = 50;
        Slot slot = list[0];
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].carItemUI != null && list[i].carItemUI.item.ID <= MinId)
            {
                MinId = list[i].carItemUI.item.ID;
                slot = list[i];
            }
        }
        return slot;
    }


    public List<Slot> FindSameSlot(CarItem item)
    {
        List<Slot> list = new List<Slot>();
        foreach (var slot in slotList)
        {
            // A childCount above 1 is the occupancy test here, so slots with only their base child
            // are skipped.
            if (slot.transform.childCount > 1 && slot.GetItemId() == item.ID)
            {
                list.Add(slot);
            }
        }
        return list;
    }



    /// <summary>
    /// Returns the first two occupied, non-box slots that share a car ID below 50, in slotList
    /// order, or an empty list. The inner search adds the outer slot and its first match together,
    /// so the list jumps from 0 to 2 entries and the next outer pass breaks out.
    /// </summary>
    public List<Slot> FindSameSlot()
    {
        List<Slot> list = new List<Slot>();
        foreach (var slot in slotList)
        {
            if (!(slot.isEmpty()) && !(slot.IsDisplayBox()) && slot.carItemUI.item.ID < 50 && list.Count < 2)
            {
                foreach (var sameSlot in slotList)
                {
                    if (!(sameSlot.isEmpty()) && !(sameSlot.IsDisplayBox()) && sameSlot != slot && sameSlot.GetItemId() == slot.GetItemId())
                    {
                        if (!list.Contains(slot))
                        {
                            list.Add(slot);
                        }
                        list.Add(sameSlot);
                        break;
                    }
                }
            }
            else if (list.Count >= 2)
            {
                break;
            }

        }
        return list;
    }

    public List<Slot> FindNotEmptySlot()
    {
        List<Slot> list = new List<Slot>();
        foreach (var slot in slotList)
        {
            if (!slot.isEmpty())
            {
                list.Add(slot);
            }
        }
        return list;
    }


    //寻找不为空的矩阵最大ID
    public int FindMaxIdInNotEmptySlot()
    {
        // Starts at 1, so a board with no car returns 1; using >= lets equal IDs pass through
        // unchanged.
        int MaxId = 1;
        List<Slot> list = FindNotEmptySlot();
        for (int i = 0; i < list.Count; i++)
        {
            Debug.Log(list[i].gameObject.name);
            if(list[i].carItemUI != null && list[i].carItemUI.item.ID >= MaxId)
            {
                MaxId = list[i].carItemUI.item.ID;
            }
           
        }
        return MaxId;
    }



    /// <summary>
    /// Highlights every other occupied slot whose car matches item, excluding the slot passed in.
    /// The previous set is cleared first, so call StopAnimSelectSameSlot before selecting again, or
    /// the old highlights are no longer tracked here.
    /// </summary>
    public void FindSelectSameSlot(Slot slot, CarItem item)
    {
        sameNotSelfSlots.Clear();
        foreach (var selectSlot in slotList)
        {
            if (selectSlot.transform.childCount > 1 && selectSlot.GetItemId() == item.ID && slot != selectSlot)
            {
                sameNotSelfSlots.Add(selectSlot);
            }
        }

        for (int i = 0; i < sameNotSelfSlots.Count; i++)
        {
            sameNotSelfSlots[i].PlaySelectAnim();
        }
    }

    public void StopAnimSelectSameSlot()
    {
        for (int i = 0; i < sameNotSelfSlots.Count; i++)
        {
            sameNotSelfSlots[i].StopSelectAnim();
        }
    }


    /// <summary>
    /// 点击生成slot按钮的调用函数
    /// </summary>
    public void SpawnNewSlot(int CarID = 0)
    {
        // Caps the board at 12 slots; further calls do nothing.
        if (slotList.Count >= 12)
        {
            return;
        }
        GameObject obj = GameObject.Instantiate(slotPrefab);
        // Passing false keeps the prefab's local layout values instead of preserving its world
        // position under the new parent.
        obj.transform.SetParent(transform, false);
        obj.transform.localScale = Vector3.one * 0.75f;
        Slot slot = obj.GetComponent<Slot>();
        if (CarID != 0)
        {
            CarItem item = SlotManager.Instance.GetCarItemById(CarID);
            slot.CreateCarItem(item);
        }
        slotList.Add(slot);

        // Every call repositions all slots by index on a 263.6-unit grid, with rows at y 203.3,
        // -16.2 and -235.7. Up to 6 slots use 2 columns, up to 9 use 3 and up to 12 use 4, and a
        // partial bottom row is centred. Example: with 5 slots, indices 0–3 fill a 2×2 block at x
        // ±131.8 and index 4 sits alone at x 0 on the bottom row.
        int curSlotCount = slotList.Count;
        if (curSlotCount <= 6)
        {
            for (int i = 0; i < slotList.Count; i++)
            {
                if (i <= 3)
                {
                    if (i <= 1)
                    {
                        slotList[i].GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-131.8f + i * 263.6f, 203.3f, 0);
                    }
                    else if (i <= 3)
                    {
                        slotList[i].GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-131.8f + (i - 2) * 263.6f, -16.2f, 0);
                    }
                }
                else
                {
                    if (curSlotCount == 5)
                    {
                        slotList[i].GetComponent<RectTransform>().anchoredPosition3D = new Vector3(0, -235.7f, 0);
                    }
                    else
                    {
                        slotList[i].GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-131.8f + (i - 4) * 263.6f, -235.7f, 0);
                    }
                }
            }
        }
        else if (curSlotCount <= 9)
        {
            for (int i = 0; i < slotList.Count; i++)
            {
                if (i <= 5)
                {
                    if (i <= 2)
                    {
                        slotList[i].GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-263.6f + i * 263.6f, 203.3f, 0);
                    }
                    else if (i <= 5)
                    {
                        slotList[i].GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-263.6f + (i - 3) * 263.6f, -16.2f, 0);
                    }
                }
                else
                {
                    if (curSlotCount == 7)
                    {
                        slotList[i].GetComponent<RectTransform>().anchoredPosition3D = new Vector3(0, -235.7f, 0);
                    }
                    else if (curSlotCount == 8)
                    {
                        slotList[i].GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-131.8f + (i - 6) * 263.6f, -235.7f, 0);
                    }
                    else
                    {
                        slotList[i].GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-263.6f + (i - 6) * 263.6f, -235.7f, 0);
                    }
                }
            }
        }
        else if (curSlotCount <= 12)
        {
            for (int i = 0; i < slotList.Count; i++)
            {
                if (i <= 7)
                {
                    if (i <= 3)
                    {
                        slotList[i].GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-395.4f + i * 263.6f, 203.3f, 0);
                    }
                    else if (i <= 7)
                    {
                        slotList[i].GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-395.4f + (i - 4) * 263.6f, -16.2f, 0);
                    }
                }
                else
                {
                    // With 10 slots the bottom two sit at x -131.8 and 131.8; with 11 the bottom
                    // three start at -263.6; with 12 the bottom four start at -395.4.
                    if (curSlotCount == 10)
                    {
                        slotList[i].GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-131.8f + (i - 8) * 263.6f, -235.7f, 0);
                    }
                    else if (curSlotCount == 11)
                    {
                        slotList[i].GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-263.6f + (i - 8) * 263.6f, -235.7f, 0);
                    }
                    else
                    {
                        slotList[i].GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-395.4f + (i - 8) * 263.6f, -235.7f, 0);
                    }
                }
            }
        }
    }

    /// <summary>
    /// 点击生成slot按钮的调用函数
    /// </summary>
    public void SpawnNewSlotPro(int CarID = 0)
    {
        if (slotList.Count >= 12)
        {
            return;
        }
        GameObject obj = GameObject.Instantiate(slotPrefab);
        obj.transform.SetParent(transform, false);
        obj.transform.localScale = Vector3.one * 0.8f;
        Slot slot = obj.GetComponent<Slot>();
        if (CarID != 0)
        {
            CarItem item = SlotManager.Instance.GetCarItemById(CarID);
            slot.CreateCarItem(item);
        }
        slotList.Add(slot);

        // Follows the same flow as SpawnNewSlot, but with 0.8 scale and a 200-unit grid of at most
        // three columns, adding rows instead. Up to 4 slots form a 2×2 block at y 95 and -95, up
        // to 6 use two rows of three, up to 9 add a row at y 285, and up to 12 add a row at y
        // -285. Example: with 11 slots, indices 9 and 10 land at x -100 and 100, y -285.
        int curSlotCount = slotList.Count;
        if (curSlotCount <= 4)
        {
            for (int i = 0; i < slotList.Count; i++)
            {
                if (i <= 1)
                {
                    slotList[i].GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-100 + i * 200, 95f, 0);
                }
                else if (i <= 3)
                {
                    slotList[i].GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-100 + (i - 2) * 200, -95f, 0);
                }
            }
        }
        else if (curSlotCount <= 6)
        {
            for (int i = 0; i < slotList.Count; i++)
            {
                if (i <= 2)
                {
                    slotList[i].GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-200 + i * 200, 95f, 0);
                }
                else
                {
                    // With 5 slots the bottom two are centred at x ±100; with 6 the bottom row
                    // starts at x -200, like the top row.
                    if (curSlotCount == 5)
                    {
                        slotList[i].GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-100 + (i - 3) * 200, -95f, 0);
                    }
                    else
                    {
                        slotList[i].GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-200 + (i - 3) * 200, -95f, 0);
                    }
                }
            }
        }
        else if (curSlotCount <= 9)
        {
            for (int i = 0; i < slotList.Count; i++)
            {
                if (i <= 2)
                {
                    slotList[i].GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-200 + i * 200, 285f, 0);
                }
                else if (i <= 5)
                {
                    slotList[i].GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-200 + (i - 3) * 200, 95f, 0);
                }
                else
                {
                    if (curSlotCount == 7)
                    {
                        slotList[i].GetComponent<RectTransform>().anchoredPosition3D = new Vector3(0, -95f, 0);
                    }
                    else if (curSlotCount == 8)
                    {
                        slotList[i].GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-100 + (i - 6) * 200, -95f, 0);
                    }
                    else
                    {
                        slotList[i].GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-200 + (i - 6) * 200, -95f, 0);
                    }
                }
            }
        }
        else if (curSlotCount <= 12)
        {
            for (int i = 0; i < slotList.Count; i++)
            {
                if (i <= 2)
                {
                    slotList[i].GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-200 + i * 200, 285f, 0);
                    Debug.Log("方格D数量：ID:" + i + "坐标：" + slotList[i].GetComponent<RectTransform>().anchoredPosition3D);
                }
                else if (i <= 5)
                {
                    slotList[i].GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-200 + (i - 3) * 200, 95f, 0);
                    Debug.Log("方格D数量：ID:" + i + "坐标：" + slotList[i].GetComponent<RectTransform>().anchoredPosition3D);
                }
                else if (i <= 8)
                {
                    slotList[i].GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-200 + (i - 6) * 200, -95f, 0);
                    Debug.Log("方格D数量：ID:" + i + "坐标：" + slotList[i].GetComponent<RectTransform>().anchoredPosition3D);
                }
                else
                {
                    if (curSlotCount == 10)
                    {
                        slotList[i].GetComponent<RectTransform>().anchoredPosition3D = new Vector3(0, -285f, 0);
                    }
                    else if (curSlotCount == 11)
                    {
                        slotList[i].GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-100 + (i - 9) * 200, -285f, 0);
                    }
                    else
                    {
                        slotList[i].GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-200 + (i - 9) * 200, -285f, 0);
                    }
                    Debug.Log("方格D数量：ID:" + i + "坐标：" + slotList[i].GetComponent<RectTransform>().anchoredPosition3D);
                }
            }
        }
    }

    public void playEffect(Vector3 pos)
    {
        // Skips the effect while the main panel's canvas group is fully transparent.
        if (((MainPanel)UIManager.Instance.GetPanel(PanelType.MainPanel)).mainCG.alpha==0)
        {
            return;
        }
        effObj.transform.position = pos;
        // Turning the object off and then on restarts whatever it runs on activation, so a repeat
        // call replays the effect even while it is still showing.
        effObj.gameObject.SetActive(false);
        effObj.gameObject.SetActive(true);
    }

    public void PlaySpriteAnim(Vector3 pos, CarItem carItem)
    {
        playEffect(pos);
        spriteAnim.gameObject.SetActive(true);
        spriteAnim.transform.position = pos;
        Sprite sprite = Resources.Load<Sprite>(carItem.SpritePath);
        spriteLeft.sprite = sprite;
        spriteRight.sprite = sprite;
        // Width is fixed at 187 and height follows the sprite's aspect ratio; a 100×200 sprite
        // gives scale 2 and a size of 187×374. A path that loads no sprite fails here on
        // sprite.rect.
        float scale = sprite.rect.height / sprite.rect.width;
        spriteLeftRecttrans.sizeDelta = new Vector2(187, 187 * scale);
        spriteRightRecttrans.sizeDelta = new Vector2(187, 187 * scale);
        spriteAnim.Play();
        // Each call starts its own 0.4-second hide, so a hide scheduled by an earlier call can
        // close an animation started less than 0.4 seconds after it.
        StartCoroutine(CloseSpriteAnim());
    }
    IEnumerator CloseSpriteAnim()
    {
        yield return new WaitForSeconds(0.4f);
        spriteAnim.gameObject.SetActive(false);
    }

    /// <summary>
    /// Sums OutputGold_second over the occupied slots, skipping any without a car item UI or item;
    /// an empty board yields 0.
    /// </summary>
    public decimal UpdateOutputSpeed()
    {
        decimal outputSpeed = 0;
        notEmptySlotList = null;
        notEmptySlotList = FindNotEmptySlot();

        foreach (var slot in notEmptySlotList)
        {
            if (slot.carItemUI != null && slot.carItemUI.item != null)
            {
                outputSpeed += slot.carItemUI.item.OutputGold_second;
            }
        }
        return outputSpeed;
    }

    /// <summary>
    /// Half alpha dims the trash target; RevertTrashImg restores full opacity.
    /// </summary>
    public void DisplayTrashImg()
    {
        trashObj.alpha = 0.5f;
    }
    public void RevertTrashImg()
    {
        trashObj.alpha = 1;
    }

    public void PlayTrashPs()
    {
        for (int i = 0; i < trashPs.Length; i++)
        {
            // Each particle system is activated before Play so it can emit; StopTrashPs reverses
            // the order, stopping each system before deactivating it.
            trashPs[i].gameObject.SetActive(true);
            trashPs[i].Play();
        }
    }
    public void StopTrashPs()
    {
        for (int i = 0; i < trashPs.Length; i++)
        {
            trashPs[i].Stop();
            trashPs[i].gameObject.SetActive(false);
        }
    }
}
