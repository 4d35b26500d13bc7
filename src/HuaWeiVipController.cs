/*
 * Tracks membership and package entitlements from PlayerPrefs. Awake sets the singleton and
 * switches VIP features on only for two channel values. When they are on, card and most package
 * flags are true while the stored purchase time is inside a fixed window of 1, 7 or 30 days; the
 * other flags come from stored 0/1 values. Start then pays daily diamonds through FreeDiamonds, at
 * most once per calendar date for each entitlement.
 */
using UnityEngine;
using System;

public class HuaWeiVipController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; other code reads IsOpenVIP through it.
    /// </summary>
    public static HuaWeiVipController ins;

    /// <summary>
    /// 新手礼包
    /// </summary>
    public bool NewPackage;
    /// <summary>
    /// 超级大礼包
    /// </summary>
    public bool SuperPackage;
    /// <summary>
    /// 双倍收益礼包
    /// </summary>
    public bool DoubleAdditionForever;
    /// <summary>
    /// 首充礼包
    /// </summary>
    public bool IsFirstBuy;
    /// <summary>
    /// 复活礼包
    /// </summary>
    public bool FuHuoPackage;
    /// <summary>
    /// 假期礼包
    /// </summary>
    public bool IsOnVacationPackage;

    /// <summary>
    /// 天卡用户
    /// </summary>
    public bool IsDayCardUser;
    /// <summary>
    /// 周卡用户
    /// </summary>
    public bool IsWeekCardUser;
    /// <summary>
    /// 月卡用户
    /// </summary>
    public bool IsMonthCardUser;

    /// <summary>
    /// Loaded in Awake before CheckNewPackage reads it.
    /// </summary>
    public DateTime buyNewPackageTime = DateTime.MinValue;

    private int vip_day;

    public bool IsOpenVIP;

    private void Awake()
    {
        ins = this;
        if (TJApp.channel.Equals("huawei") || TJApp.channel.Equals("oppo"))
        {
            IsOpenVIP = true;
        }
        // When VIP features are off, every entitlement flag keeps its default.
        if (!IsOpenVIP) return;
        
        if (TJApp.channel.Equals("huawei"))
        {
            // A stored day count copies the generic purchase time into one card key. The key is
            // the month card for more than 7, the week card for 2 to 7, and the day card for
            // exactly 1. The count is then reset to 0 so the copy happens once. The flags set in
            // these branches are replaced by the Check results below; what lasts is the copied
            // time.
            vip_day = PlayerPrefs.GetInt("Buy_Vip_Days", 0);
            if (vip_day > 7)
            {
                IsDayCardUser = true;
                PlayerPrefs.SetString("BuyMonthCardTime", PlayerPrefs.GetString("BuyVipTime"));
                PlayerPrefs.SetInt("Buy_Vip_Days", 0);
            }
            else if (vip_day > 1)
            {
                IsWeekCardUser = true;
                PlayerPrefs.SetString("BuyWeekCardTime", PlayerPrefs.GetString("BuyVipTime"));
                PlayerPrefs.SetInt("Buy_Vip_Days", 0);
            }
            else if (vip_day == 1)
            {
                IsMonthCardUser = true;
                PlayerPrefs.SetString("BuyDayCardTime", PlayerPrefs.GetString("BuyVipTime"));
                PlayerPrefs.SetInt("Buy_Vip_Days", 0);
            }
        }

        // Times are stored as culture-formatted text and read back with Convert.ToDateTime. A
        // missing key falls back to DateTime.MinValue, which lies outside every window.
        buyNewPackageTime = Convert.ToDateTime(PlayerPrefs.GetString("BuyNewPackageTime", DateTime.MinValue.ToString()));

        IsDayCardUser = CheckIsDayCardUser();
        IsWeekCardUser = CheckIsWeekCardUser();
        IsMonthCardUser = CheckIsMonthCardUser();

        CheckSuperPackage();
        CheckNewPackage();
        CheckFuHuoPackageLevelTime();
        CheckHaveOnVacationPackage();
        CheckFirstBuyPackage();
        DoubleAdditionForever = PlayerPrefs.GetInt("DoubleAdditionForever", 0) == 1;
        // Only these six flags change the ad state; SuperPackage, NewPackage and
        // DoubleAdditionForever do not.
        if (IsDayCardUser || IsWeekCardUser || IsMonthCardUser || FuHuoPackage || IsOnVacationPackage || IsFirstBuy)
        {
            VipChangeAdsState();
        }
    }

    /// <summary>
    /// Active while fewer than 86400 seconds have passed since purchase. For example, a purchase
    /// 23h ago gives 86400 - 82800 = 3600 &gt; 0, which is true.
    /// </summary>
    private bool CheckIsDayCardUser()
    {
        double vipTime = 24 * 3600;
        var buyTime = Convert.ToDateTime(PlayerPrefs.GetString("BuyDayCardTime", DateTime.MinValue.ToString()));
        var result = vipTime - (DateTime.Now - buyTime).TotalSeconds > 0;
        return result;
    }

    /// <summary>
    /// Same test with a 604800-second (7-day) window.
    /// </summary>
    private bool CheckIsWeekCardUser()
    {
        double vipTime = 7 * 24 * 3600;
        var buyTime = Convert.ToDateTime(PlayerPrefs.GetString("BuyWeekCardTime", DateTime.MinValue.ToString()));
        var result = vipTime - (DateTime.Now - buyTime).TotalSeconds > 0;
        return result;
    }

    /// <summary>
    /// Same test with a 2592000-second (30-day) window.
    /// </summary>
    private bool CheckIsMonthCardUser()
    {
        double vipTime = 30 * 24 * 3600;
        var buyTime = Convert.ToDateTime(PlayerPrefs.GetString("BuyMonthCardTime", DateTime.MinValue.ToString()));
        var result = vipTime - (DateTime.Now - buyTime).TotalSeconds > 0;
        return result;
    }

    /// <summary>
    /// The revive package flag lasts 7 days from its purchase time. It is separate from the integer
    /// "FuHuoPackage" revive count that GamePanel uses.
    /// </summary>
    private void CheckFuHuoPackageLevelTime()
    {
        double time = 7 * 24 * 3600;
        var buyTime = Convert.ToDateTime(PlayerPrefs.GetString("FuHuoPackageBuyTime", DateTime.MinValue.ToString()));
        FuHuoPackage = time - (DateTime.Now - buyTime).TotalSeconds > 0;
    }

    private void CheckHaveOnVacationPackage()
    {
        IsOnVacationPackage = PlayerPrefs.GetInt("IsHaveOnVacationPackage", 0) == 1;
    }

    private void CheckFirstBuyPackage()
    {
        double time = 7 * 24 * 3600;
        var buyTime = Convert.ToDateTime(PlayerPrefs.GetString("FirstBuyPackageBuyTime", DateTime.MinValue.ToString()));
        IsFirstBuy = time - (DateTime.Now - buyTime).TotalSeconds > 0;
    }

    /// <summary>
    /// Start runs after every Awake, so the flags it depends on are already computed.
    /// </summary>
    void Start()
    {
        if (!IsOpenVIP) return;

        var diamond = FreeDiamonds();
        if (diamond != 0)
        {
            CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.diamond, 100, Vector3.zero, 0);
            GameData.Instance.diamondsNum = GameData.Instance.diamondsNum + diamond;
            TipManager.ins.ShowText("今日会员奖励" + diamond + "钻石已到账");
        }
    }

    /// <summary>
    /// 查询是否新手
    /// </summary>
    void CheckNewPackage()
    {
        // Relies on buyNewPackageTime being loaded first in Awake.
        double time = 7 * 24 * 3600;
        NewPackage = time - (DateTime.Now - buyNewPackageTime).TotalSeconds > 0;
    }

    /// <summary>
    /// 查询是否超级大礼包
    /// </summary>
    void CheckSuperPackage()
    {
        SuperPackage = PlayerPrefs.GetInt("IsHaveSuperPackage", 0) == 1;
    }

    /// <summary>
    /// 设置广告状态
    /// </summary>
    public void VipChangeAdsState()
    {
        TJAds.freeAd = false;//true 折叠 false 重新显示插屏广告
    }

    /// <summary>
    /// 免费抽奖次数
    /// </summary>
    public bool FreeReward()
    {
        // Compares today's date text with the stored one. The method does not record a claim, so
        // it keeps returning true on the same day until today's date is written under that key.
        if (NewPackage || IsDayCardUser || IsWeekCardUser || IsMonthCardUser)
        {
            return DateTime.Now.Date.ToString() != PlayerPrefs.GetString("FreeChouJiang", DateTime.MinValue.Date.ToString());
        }
        return false;
    }

    /// <summary>
    /// 每日赠送钻石
    /// </summary>
    /// <returns></returns>
    public int FreeDiamonds()
    {
        // Adds each active entitlement's daily amount, then writes today's date under that
        // entitlement's key so a second call on the same day adds nothing. For example, a month
        // card plus the super package on a new day gives 40 + 50 = 90.
        int diamonds = 0;
        if (IsMonthCardUser)
        {
            if (DateTime.Now.Date.ToString() != PlayerPrefs.GetString("MonthCardUserGetDiamondsRewardTimes", DateTime.MinValue.Date.ToString()))
            {
                diamonds += 40;
                PlayerPrefs.SetString("MonthCardUserGetDiamondsRewardTimes", DateTime.Now.Date.ToString());
            }
        }
        if (IsWeekCardUser)
        {
            if (DateTime.Now.Date.ToString() != PlayerPrefs.GetString("WeekCardUserGetDiamondsRewardTimes", DateTime.MinValue.Date.ToString()))
            {
                diamonds += 35;
                PlayerPrefs.SetString("WeekCardUserGetDiamondsRewardTimes", DateTime.Now.Date.ToString());
            }
        }
        if (IsDayCardUser)
        {
            if (DateTime.Now.Date.ToString() != PlayerPrefs.GetString("DayCardUserGetDiamondsRewardTimes", DateTime.MinValue.Date.ToString()))
            {
                diamonds += 30;
                PlayerPrefs.SetString("DayCardUserGetDiamondsRewardTimes", DateTime.Now.Date.ToString());
            }
        }
        if (NewPackage)
        {
            if (DateTime.Now.Date.ToString() != PlayerPrefs.GetString("NewPackageGetDiamonds", DateTime.MinValue.Date.ToString()))
            {
                diamonds += 30;
                PlayerPrefs.SetString("NewPackageGetDiamonds", DateTime.Now.Date.ToString());
            }
        }
        if (SuperPackage)
        {
            if (DateTime.Now.Date.ToString() != PlayerPrefs.GetString("SuperPackageGetDiamonds", DateTime.MinValue.Date.ToString()))
            {
                diamonds += 50;
                PlayerPrefs.SetString("SuperPackageGetDiamonds", DateTime.Now.Date.ToString());
            }
        }
        if (IsFirstBuy)
        {
            if (DateTime.Now.Date.ToString() != PlayerPrefs.GetString("FirstBuyPackageGetDiamonds", DateTime.MinValue.Date.ToString()))
            {
                diamonds += 50;
                PlayerPrefs.SetString("FirstBuyPackageGetDiamonds", DateTime.Now.Date.ToString());
            }
        }
        return diamonds;
    }
}
