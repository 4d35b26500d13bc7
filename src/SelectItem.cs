/*
 * Shows one car in the selection list at a given anchored position. A locked car appears as a
 * black silhouette with a lock, and UnLockCar reveals it in place.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 选车列表中的一辆车，未解锁时显示黑色剪影和锁
/// </summary>
public class SelectItem : MonoBehaviour
{
    public Image carImg;
    public GameObject lockObj;
    public CarItem carItem;

    public void SetItem(Sprite sprite, bool unlocked, Vector2 pos, CarItem item)
    {
        gameObject.SetActive(true);
        carItem = item;
        carImg.sprite = sprite;
        // Called after the sprite is assigned, so the image takes that sprite's size.
        carImg.SetNativeSize();
        GetComponent<RectTransform>().anchoredPosition = pos;
        if (unlocked)
        {
            UnLockCar();
        }
        else
        {
            carImg.color = Color.black;
            lockObj.SetActive(true);
        }
    }

    public void UnLockCar()
    {
        carImg.color = Color.white;
        lockObj.SetActive(false);
    }
}
