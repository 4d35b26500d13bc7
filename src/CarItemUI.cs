/*
 * Drag-and-drop for a car icon in the merge grid. Begin-drag makes the icon let raycasts through
 * and highlights matching slots; drag follows the pointer; end-drag snaps the icon back and then
 * acts on whatever lies under the pointer. A trash, move or merge broadcasts the new output speed
 * and saves; any other drop leaves everything unchanged. A merge clears both slots and creates the
 * result in the target, and may raise the max level, unlock cars and open the new-car panel.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 格子里的车。拖到同等级的车上合成下一级，拖到空格子上移动，拖到垃圾桶上丢弃，
/// 其他地方松手则回到原位。
/// </summary>
public class CarItemUI : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// 暴击加成期间每次合成多升一级的概率（百分比）
    /// </summary>
    const int CritRate = 30;

    public CarItem item;

    private Slot slot;
    private CanvasGroup canvasGroup;

    public void SetItem(CarItem carItem)
    {
        item = carItem;
        GetComponent<Image>().sprite = Resources.Load<Sprite>(item.SpritePath);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // The source slot is captured once per drag; MoveTo updates it when the car changes slots.
        slot = transform.parent.GetComponent<Slot>();
        // 拖动时不挡射线，松手时 pointerCurrentRaycast 才是车下面的东西
        canvasGroup = gameObject.GetOrAddComponent<CanvasGroup>();
        canvasGroup.blocksRaycasts = false;
        SlotPanel.Instance.FindSelectSameSlot(slot, item);
        SlotPanel.Instance.DisplayTrashImg();
    }

    public void OnDrag(PointerEventData eventData)
    {
        transform.position = eventData.position;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        canvasGroup.blocksRaycasts = true;
        SlotPanel.Instance.StopAnimSelectSameSlot();
        SlotPanel.Instance.RevertTrashImg();
        // Snapping back before inspecting the target means every early return leaves the car in
        // its original slot.
        transform.localPosition = Vector3.zero;

        GameObject target = eventData.pointerCurrentRaycast.gameObject;
        // Dropping on nothing under the pointer does nothing.
        if (target == null)
        {
            return;
        }
        // The trash is recognised by comparing the nearest CanvasGroup above the hit object with
        // SlotPanel's trashObj.
        if (target.GetComponentInParent<CanvasGroup>() == SlotPanel.Instance.trashObj)
        {
            Trash();
        }
        else
        {
            Slot targetSlot = target.GetComponentInParent<Slot>();
            // Dropping outside any slot, or back on the car's own slot, changes nothing.
            if (targetSlot == null || targetSlot == slot)
            {
                return;
            }
            if (targetSlot.isEmpty())
            {
                MoveTo(targetSlot);
            }
            else if (!targetSlot.IsDisplayBox() && targetSlot.GetItemId() == item.ID && item.ID < 50)
            {
                Merge(targetSlot);
            }
            else
            {
                return;
            }
        }
        // This is reached only after a trash, move or merge.
        GameController.EventDispatcher.DispatchEvent("event_outputspeed", SlotPanel.Instance.UpdateOutputSpeed());
        GameData.Instance.SaveData();
    }

    void Trash()
    {
        slot.ClearCar();
        SlotPanel.Instance.PlayTrashPs();
        TimerManager.AddDelayTimer("StopTrashPs", 1f, (object[] args) =>
        {
            SlotPanel.Instance.StopTrashPs();
        });
    }

    void MoveTo(Slot targetSlot)
    {
        slot.carItemUI = null;
        transform.SetParent(targetSlot.transform, false);
        transform.localPosition = Vector3.zero;
        targetSlot.carItemUI = this;
        slot = targetSlot;
    }

    /// <summary>
    /// 两辆同级车合成下一级；暴击加成期间可能多升一级，否则按 FreeCarsLevelUpData 可能免费升级。
    /// 得到新的最高等级时解锁选车并弹出新车面板。
    /// </summary>
    void Merge(Slot targetSlot)
    {
        int newId = item.ID + 1;
        bool crit = false;
        // Each merge uses one crit charge while any remain, whether or not it crits.
        if (Slot.goldNum > 0)
        {
            Slot.goldNum--;
            // newId < 50 keeps a crit result at 50 or below. Example: two Lv.10 cars give 11, and
            // a 30% crit makes it 12.
            if (newId < 50 && Random.Range(0, 100) < CritRate)
            {
                crit = true;
                ((CritPanel)UIManager.Instance.GetPanel(PanelType.CritPanel)).TriggerCritCar(newId, newId + 1);
                newId++;
            }
            ((MainPanel)UIManager.Instance.GetPanel(PanelType.MainPanel)).UpdateCritState();
        }
        if (!crit)
        {
            // Free upgrades apply only without a crit and are capped at 50.
            int plus = BuyCarManager.Instance.CheckUpgradeCar(newId);
            if (plus > 0)
            {
                newId = Mathf.Min(newId + plus, 50);
                TipManager.ins.ShowText("免费升级到 Lv." + newId);
            }
        }

        CarItem newItem = SlotManager.Instance.GetCarItemById(newId);
        SlotPanel.Instance.PlaySpriteAnim(targetSlot.transform.position, item);
        targetSlot.ClearCar();
        slot.ClearCar();
        // The new car goes into the target slot after both slots are cleared.
        targetSlot.CreateCarItem(newItem);

        if (newId > GameData.Instance.maxCarLevel)
        {
            int oldMax = GameData.Instance.maxCarLevel;
            GameData.Instance.maxCarLevel = newId;
            // 选车面板还没打开过时，它的 Awake 会按新的最高等级建列表
            var selectCarPanel = (SelectCarPanel)UIManager.Instance.GetPanel(PanelType.SelectCarPanel);
            if (selectCarPanel.itemList.Count > 0)
            {
                // Every level skipped by a crit or free upgrade is unlocked as well. Example: old
                // max 11 and new 13 unlock 12 and 13.
                for (int i = oldMax + 1; i <= newId; i++)
                {
                    selectCarPanel.UnlockCar(i);
                }
            }
            // 先打开面板（第一次打开时它的 Awake 才取到奖励文字），再填内容
            var newCarPanel = (NewCarPanel)UIManager.Instance.GetPanel(PanelType.NewCarPanel);
            newCarPanel.OnEnter();
            newCarPanel.SetNewCar(newItem);
        }
    }
}
