/*
 * Decides how each car level can be bought, prices it, and picks cars for the quick-buy, free, ad
 * and free-upgrade offers, all measured against GameData.Instance.maxCarLevel. GetCanBuyState
 * holds the core rule; GetQuickCarID, GetFreeLevelUp and CheckUpgradeCar build on it, and
 * getCarCoinPrice feeds the quick-buy choice. Owned bonus items are read from the dash-separated
 * GameData.Instance.activeItem string one frame after Start, into activeItems and the two max
 * levels. SyncDisCount and SyncSpeed turn those levels into discount and coinSpeed, and
 * GetItemString writes the flags back in the same format.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BuyCarManager : MonoBehaviour {

    /// <summary>
    /// Purchase modes returned by GetCanBuyState; pay, pay_4 and pay_6 come up only when the VIP
    /// flag is on, for the levels one, two and three above the highest car.
    /// </summary>
    public enum CanBuyState
    {
        locked,//未解锁

        diamon,//可钻石购买  =  当前车-需要购买的车 < 3
        coin,//可金币购买  =  当前车-需要购买的车 >= 4

        ad,//可看视频购买      高福利车
        pay,//可以用RMB购买
        pay_4,//可以用RMB购买
        pay_6,//可以用RMB购买
    }

    private static BuyCarManager _instance;

    /// <summary>
    /// Resolved on first access from the BuyCarManager component on the GameObject named Scripts,
    /// then cached so later calls skip the scene search.
    /// </summary>
    public static BuyCarManager Instance
    {

        get
        {
            if (_instance == null)
            {
                _instance = GameObject.Find("Scripts").GetComponent<BuyCarManager>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Item table rows with their active flags filled in by InitActiveItem; null until then, which
    /// GetItemString checks for.
    /// </summary>
    public List<itemData> activeItems;

    /// <summary>
    /// Highest level among active items of type 1 (speed) and of any other type (discount); zero
    /// means none is active.
    /// </summary>
    public int MaxSpeedlevel;
    public int MaxDiscountlevel;

    /// <summary>
    /// Fraction taken off coin prices, e.g. 0.2 for an item value of 20.
    /// </summary>
    public float discount;

    /// <summary>
    /// Output multiplier rebuilt by SyncSpeed; 1 means no bonus.
    /// </summary>
    public float coinSpeed = 1;

    private void Awake()
    {
    }

    /// <summary>
    /// Yields one frame first, so InitActiveItem runs on the frame after Start begins rather than
    /// inside it.
    /// </summary>
    IEnumerator Start()
    {
        yield return 1;
        InitActiveItem();
    }

    /// <summary>
    /// Coin price grows geometrically with how often this level was bought, counted in PlayerPrefs
    /// under CarBuyCount plus the level. Example: Buy_Gold 100, Add_Gold 1.2, two purchases and
    /// discount 0.1 give 100 × 1.44 × 0.9 = 129.6.
    /// </summary>
    public double getCarCoinPrice(int carLevel)
    {
        var buyCount = PlayerPrefs.GetInt("CarBuyCount" + carLevel, 0);
        CarItem car = SlotManager.Instance.GetCarItemById(carLevel);
        return (double)car.Buy_Gold * Mathf.Pow(car.Add_Gold, buyCount) *(1- discount);
    }

    public int getCarDiamondPrice(int carLevel)
    {
        CarItem car = SlotManager.Instance.GetCarItemById(carLevel);
        return car.buy_diamond;
    }

    /// <summary>
    /// Rules are tried in order and the first match wins: non-positive level, bonus car, the
    /// starter car while the highest level is below 6, VIP paid levels, then the gap below the
    /// highest car. Example with highest level 10 and VIP off: level 11 is locked, 6 (gap 4) is
    /// coin, 8 (gap 2) is diamon, and 7 (gap 3) matches neither and falls through to locked.
    /// </summary>
    public CanBuyState GetCanBuyState(int carLevel)
    {

        if (carLevel <= 0)
        {
            return CanBuyState.locked;
        }

        int mMaxLevel = GameData.Instance.maxCarLevel;

        var mCarItem = SlotManager.Instance.GetCarItemById(mMaxLevel);

        // The bonus car comes from the table row of the highest owned level; its mode depends on
        // package type, the ad switch and the channel, and both ad paths also log an analytics
        // event.
        if (carLevel == mCarItem.bonusCar_level)//高福利车
        {

            if (GameController.Instance.packageType == PackageType.Original)
            {
                return CanBuyState.coin;
            }

            if (TJCfg.adOpen)
            {
                MrAdManager.Event("findadvcarz");
                return CanBuyState.ad;
            }

            switch (TJApp.channel)
            {
                case "lenovo":
                case "xiaomi":
                case "4399":
                case "meizu":
                case "oppo":
                case "uc":
                case "baidu":
                case "jinli":
                case "jiuyou":
                    MrAdManager.Event("findadvcarz");
                    return CanBuyState.ad;
            }

            return CanBuyState.coin;
        }

        // Below highest level 6 nothing is diamon, so level 1 is forced to coin; e.g. with highest
        // level 3, level 1 has gap 2 and would otherwise be locked.
        if (mMaxLevel < 6 && carLevel == 1)
        {
            return CanBuyState.coin;
        }

        // Checked before the locked test so levels above the highest car can be sold for money;
        // the +2 and +3 offers stop short of level 50, the +1 offer does not.
        if (HuaWeiVipController.ins.IsOpenVIP)
        {
            if (carLevel == mMaxLevel + 1)
            {
                return CanBuyState.pay;
            }
            if (carLevel == mMaxLevel + 2 && (mMaxLevel+2) < 50)
            {
                return CanBuyState.pay_4;
            }
            if (carLevel == mMaxLevel + 3 && (mMaxLevel + 3) < 50)
            {
                return CanBuyState.pay_6;
            }
        }

        if ((mMaxLevel - carLevel) < 0)
        {
            return CanBuyState.locked;
        }
        if ((mMaxLevel - carLevel) >= 4)
        {
            return CanBuyState.coin;
        }
        if (mMaxLevel >= 6 && (mMaxLevel - carLevel) < 3 && (mMaxLevel - carLevel) >= 0)
        {
            return CanBuyState.diamon;
        }
        return CanBuyState.locked;
    }

    /// <summary>
    /// Looks at the highest level and the seven below it, keeps those buyable with coins or an ad,
    /// and returns the lowest price per unit of value, where value doubles per level (price /
    /// 2^(level-1)). Example: level 10 at 5120 gives 10, level 9 at 2000 gives about 7.8, so 9
    /// wins.
    /// </summary>
    public int GetQuickCarID()
    {

        List<int> candidates = new List<int>();
        for (int i = 0; i <= 7; i++)
        {
            var state = GetCanBuyState(GameData.Instance.maxCarLevel - i);
            if (state == CanBuyState.coin || state == CanBuyState.ad)
            {
                candidates.Add(GameData.Instance.maxCarLevel - i);
            }
        }

        double minUnitPrice = getCarCoinPrice(candidates[0]) / Mathf.Pow(2, candidates[0] - 1);
        int minId = candidates[0];

        // Candidates are in descending level order and the comparison is strict, so ties keep the
        // higher level; index 0 is compared with itself, which changes nothing.
        for (int i = 0; i < candidates.Count; i++)
        {
            var unitPrice = getCarCoinPrice(candidates[i]) / Mathf.Pow(2, candidates[i] - 1);
            if (unitPrice < minUnitPrice)
            {
                minUnitPrice = unitPrice;
                minId = candidates[i];
            }
        }
        return minId;
    }

    public int GetFreeCarID()
    {
        var freeCarsData = Table<FreeCarsData>.Find(GameData.Instance.maxCarLevel);

        // Random.Range(int,int) excludes the upper bound, and < gives level 01 the values 0 to
        // weight_01 - 1, as many as its weight.
        int range = freeCarsData.random_weight_01 + freeCarsData.random_weight_02;
        int roll = Random.Range(0, range);
        if (roll < freeCarsData.random_weight_01)
        {
            return freeCarsData.random_level_01;
        }
        else
        {
            return freeCarsData.random_level_02;
        }
    }

    /// <summary>
    /// Same weighted pick as GetFreeCarID over the ad table: weights 30 and 70 give level_01 for
    /// rolls 0–29 and level_02 for 30–99.
    /// </summary>
    public int GetADCarID()
    {
        var adCarsData = Table<ADCarsData>.Find(GameData.Instance.maxCarLevel);

        int range = adCarsData.random_weight_01 + adCarsData.random_weight_02;
        int roll = Random.Range(0, range);
        if (roll < adCarsData.random_weight_01)
        {
            return adCarsData.random_level_01;
        }
        else
        {
            return adCarsData.random_level_02;
        }
    }

    #region 汽车货币加成相关

    /// <summary>
    /// Pairs the i-th dash-separated flag with the i-th item row, so the saved string must hold
    /// flags in table order, at least one per row. The max levels only rise here; they are not
    /// reset first.
    /// </summary>
    public void InitActiveItem()
    {
        activeItems = Table<itemData>.values;

        var items = GameData.Instance.activeItem.Split('-');
        for (int i = 0; i < activeItems.Count; i++)
        {
            activeItems[i].active = items[i];

            if (items[i].Equals("1"))
            {
                if (activeItems[i].type == 1)
                {
                    MaxSpeedlevel = Mathf.Max(MaxSpeedlevel, activeItems[i].level);
                }
                else
                {
                    MaxDiscountlevel = Mathf.Max(MaxDiscountlevel, activeItems[i].level);
                }
            }
        }

        SyncDisCount();
        SyncSpeed();
    }

    /// <summary>
    /// Discount comes from the type 2 row whose level equals MaxDiscountlevel; with no active
    /// discount item it is zero.
    /// </summary>
    public void SyncDisCount()
    {
        if (MaxDiscountlevel == 0)
        {
            discount = 0;
            return;
        }
        var data = GetDataByMaxDiscountlevel();

        discount = data.value / 100f;
    }

    private itemData GetDataByMaxDiscountlevel()
    {
        for (int i = 0; i < activeItems.Count; i++)
        {
            if (activeItems[i].type == 2 && MaxDiscountlevel == activeItems[i].level)
            {
                return activeItems[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Adds the speed item's percent and flat +2 and +5 boosts to a base of 1. Example: item value
    /// 50 with up2RateSpeed set gives 1 + 0.5 + 2 = 3.5.
    /// </summary>
    public void SyncSpeed()
    {
        float speed = 1f;
        if (MaxSpeedlevel != 0)
        {
            var data = GetDataByMaxSpeedlevel();
            speed = speed + data.value / 100f;
        }

        if (GameController.Instance.up2RateSpeed)
        {
            speed += 2f;
        }

        if (GameController.Instance.up5RateSpeed)
        {
            speed += 5f;
        }

        // coinSpeed is assigned before UpdateOutputSpeed is called, and that call's return value
        // becomes the event payload.
        coinSpeed = speed;
        GameController.EventDispatcher.DispatchEvent("event_outputspeed", SlotPanel.Instance.UpdateOutputSpeed());
    }

    private itemData GetDataByMaxSpeedlevel()
    {
        for (int i = 0; i < activeItems.Count; i++)
        {
            if (activeItems[i].type == 1 && MaxSpeedlevel == activeItems[i].level)
            {
                return activeItems[i];
            }
        }
        return null;
    }


    /// <summary>
    /// Rebuilds the flag string in row order, in the format InitActiveItem splits.
    /// </summary>
    public string GetItemString()
    {
        if (activeItems == null)
        {
            return string.Empty;
        }

        string result = "";
        foreach (var item in activeItems)
        {
            if (string.IsNullOrEmpty(result))
            {
                result += item.active;
            }
            else
            {
                result = result + "-" + item.active;
            }
        }
        return result;
    }

    #endregion

    /// <summary>
    /// Scans down from the highest level and returns the first coin-buyable level, or -1 if none.
    /// </summary>
    public int GetFreeLevelUp()
    {
        int candLevel = -1;
        for (int i = GameData.Instance.maxCarLevel; i > 0; i--)
        {
            if (GetCanBuyState(i) == CanBuyState.coin)
            {
                candLevel = i;
                break;
            }
        }

        return candLevel;
    }

    /// <summary>
    /// The free-upgrade chance depends on the gap between the top coin-buyable level and the given
    /// car. Gaps above 5 return -1 at once; otherwise the row with the gap as id is drawn against
    /// the sum of all rows' chances. Example: chances 10, 20, 30, 40 (total 100) with the gap's row
    /// at 20 give a 20% chance of returning its plus_level.
    /// </summary>
    public int CheckUpgradeCar(int currentCar)
    {
        int r = -1;
        int freeLevel = GetFreeLevelUp();
        if (freeLevel - currentCar > 5)
        {
            return r;
        }

        var levelup = Table<FreeCarsLevelUpData>.Find(freeLevel - currentCar);
        int total = 0;
        var datas = Table<FreeCarsLevelUpData>.values;
        for (int i = 0; i < datas.Count; i++)
        {
            total += datas[i].freelevelup_chance;
        }

        // When Find yields null, as for a gap with no row, -1 is returned.
        if (levelup != null && Random.Range(0, total) < levelup.freelevelup_chance)
        {
            return levelup.plus_level;
        }
        return r;
    }
}
