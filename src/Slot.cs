/*
 * One cell of the merge board, holding a car, a box or nothing. GameData serialises each slot
 * through IsDisplayBox, isEmpty and GetItemId. AddBox places a box, and clicking it runs OpenBox,
 * which replaces the box with a car, refreshes the output speed and saves. goldNum is static and
 * shared by all slots.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 合成面板的一个格子：空着、放一辆车（carItemUI）或放一个宝箱。车和宝箱是格子的子物体；
/// 格子自己只有一个子物体 selectObj（可合成提示框），所以 childCount > 1 表示有东西。
/// </summary>
public class Slot : MonoBehaviour
{
    /// <summary>
    /// 暴击加成剩余的合成次数：购买后为 20，每次合成减一，期间合成有机会多升一级
    /// </summary>
    public static int goldNum = 0;

    /// <summary>
    /// 车（带 Image 和 CarItemUI）
    /// </summary>
    public GameObject carItemPrefab;
    /// <summary>
    /// 宝箱（带 Image 和 Button，点击开箱）
    /// </summary>
    public GameObject boxPrefab;
    /// <summary>
    /// 拖动同等级车时的提示框
    /// </summary>
    public GameObject selectObj;

    public CarItemUI carItemUI;
    /// <summary>
    /// 宝箱类型：0 没有宝箱，1 免费宝箱，5 超强补给，6..9 礼包
    /// </summary>
    public int boxType = 0;
    private GameObject boxObj;

    public bool isEmpty()
    {
        // A box slot has no car but still counts as not empty.
        return carItemUI == null && boxType == 0;
    }

    public bool IsDisplayBox()
    {
        return boxType != 0;
    }

    /// <summary>
    /// 车的等级；空格子和宝箱为 0
    /// </summary>
    public int GetItemId()
    {
        return carItemUI != null ? carItemUI.item.ID : 0;
    }

    public void CreateCarItem(CarItem item)
    {
        GameObject obj = Instantiate(carItemPrefab);
        obj.transform.SetParent(transform, false);
        obj.transform.localPosition = Vector3.zero;
        obj.SetActive(true);
        carItemUI = obj.GetComponent<CarItemUI>();
        carItemUI.SetItem(item);
    }

    /// <summary>
    /// 放一个宝箱，点击打开。宝箱图片取 SlotPanel.slotBoxSprites：类型 1 为第 0 张，类型 5..9 为第 1..5 张
    /// </summary>
    public void AddBox(int type)
    {
        boxType = type;
        boxObj = Instantiate(boxPrefab);
        boxObj.transform.SetParent(transform, false);
        boxObj.transform.localPosition = Vector3.zero;
        boxObj.SetActive(true);
        // The sprite index follows the box type: type 1 uses index 0, type 5 uses index 1 and type
        // 9 uses index 5.
        boxObj.GetComponent<Image>().sprite = SlotPanel.Instance.slotBoxSprites[type == 1 ? 0 : type - 4];
        boxObj.GetComponent<Button>().onClick.AddListener(OpenBox);
        // 掉落动画
        boxObj.transform.localScale = Vector3.zero;
        boxObj.transform.DOScale(1, 0.3f).SetEase(Ease.OutBack);
    }

    /// <summary>
    /// 开箱：免费宝箱按 FreeCarsData 出车，超强补给按 ADCarsData 出车，
    /// 礼包 6..9 出最高等级往下 4..1 级的车
    /// </summary>
    void OpenBox()
    {
        int carId;
        switch (boxType)
        {
            case 1:
                carId = BuyCarManager.Instance.GetFreeCarID();
                break;
            case 5:
                carId = BuyCarManager.Instance.GetADCarID();
                break;
            default:
                // The gift boxes give a car below the max level. With maxCarLevel 12, box 7 gives
                // 9 and box 6 gives 8. Max keeps the result at 1 or above, so maxCarLevel 2 with
                // box 6 gives 1.
                carId = Mathf.Max(1, GameData.Instance.maxCarLevel - (10 - boxType));
                break;
        }
        // Stops the drop tween before the box object is destroyed.
        boxObj.transform.DOKill();
        Remove(boxObj);
        boxObj = null;
        // Cleared before the car is created, so the SaveData call below stores this slot as a car.
        boxType = 0;

        CreateCarItem(SlotManager.Instance.GetCarItemById(carId));
        SlotPanel.Instance.playEffect(transform.position);
        GameController.EventDispatcher.DispatchEvent("event_outputspeed", SlotPanel.Instance.UpdateOutputSpeed());
        GameData.Instance.SaveData();
    }

    /// <summary>
    /// 移走并销毁格子里的车
    /// </summary>
    public void ClearCar()
    {
        Remove(carItemUI.gameObject);
        carItemUI = null;
    }

    /// <summary>
    /// 先移出格子再销毁，本帧内 childCount 就已经正确
    /// </summary>
    static void Remove(GameObject obj)
    {
        obj.transform.SetParent(null);
        Destroy(obj);
    }

    public void PlaySelectAnim()
    {
        selectObj.SetActive(true);
        // Kills the running tween first, so repeated calls do not stack loops. A loop count of -1
        // makes the 1 to 1.1 yoyo repeat until StopSelectAnim.
        selectObj.transform.DOKill();
        selectObj.transform.localScale = Vector3.one;
        selectObj.transform.DOScale(1.1f, 0.4f).SetLoops(-1, LoopType.Yoyo);
    }

    public void StopSelectAnim()
    {
        selectObj.transform.DOKill();
        selectObj.transform.localScale = Vector3.one;
        selectObj.SetActive(false);
    }
}
