/*
 * Singleton on the "Scripts" object, found on first access, that passes requests to the vendor
 * SDK. ShowRewardAD registers the caller's callback for the reward event before showing a rewarded
 * video. Normal shows an interstitial with default parameters. Event sends a named analytics
 * event.
 */
using System;
using UnityEngine;

/// <summary>
/// 菜单玩法的广告与打点（单例，在 "Scripts" 上），经由厂商 SDK
/// </summary>
public class AdManager : MonoBehaviour
{
    private static AdManager _instance;

    public static AdManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = GameObject.Find("Scripts").GetComponent<AdManager>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// 激励视频，看完后发奖励
    /// </summary>
    public void ShowRewardAD(Action onReward)
    {
        TJAds.Param param = new TJAds.Param();
        param.cbi.Add(TJ.DevKit.EventType.发放奖励, onReward);
        TJAds.ShowIncent(param);
    }

    /// <summary>
    /// 插屏广告
    /// </summary>
    public void Normal()
    {
        TJAds.ShowNormal(new TJAds.Param());
    }

    /// <summary>
    /// 打点：事件名 id，可带一对参数 a = b
    /// </summary>
    public static void Event(string id, string a = "", string b = "")
    {
        TJGsa.Param param = new TJGsa.Param { id = id };
        // An empty a attaches no parameter, so b is sent only together with a non-empty key.
        if (a != "")
        {
            param.dic.Add(a, b);
        }
        TJGsa.Event(param);
    }
}
