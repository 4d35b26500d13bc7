// Stand-in for the vendor SDK: ads (TJAds) and the oppo native-ad manager; no ad is ever shown, only logged.
using System;
using System.Collections.Generic;
using TJ.DevKit;
using UnityEngine;

public static class TJAds
{
    public enum Tag
    {
        channel
    }

    /// <summary>Tags the ad service gives this install: none.</summary>
    public static List<Tag> tags = new List<Tag>();

    public static bool freeAd;

    public class Param
    {
        public Callbacks cbi = new Callbacks();
    }

    /// <summary>Interstitial: logged as shown (曝光), then closed.</summary>
    public static void ShowNormal(Param param)
    {
        Debug.Log("[TJAds] interstitial");
        param.cbi.Call(EventType.曝光);
        param.cbi.Call(EventType.关闭);
    }

    /// <summary>Rewarded ad: reports itself watched, reward then close.</summary>
    public static void ShowIncent(Param param)
    {
        Debug.Log("[TJAds] rewarded ad watched");
        param.cbi.Call(EventType.发放奖励);
        param.cbi.Call(EventType.关闭);
    }

    public static void ShowBanner() => Debug.Log("[TJAds] banner shown");

    public static void CloseBanner() => Debug.Log("[TJAds] banner closed");
}

namespace TJ.SDK.oppo.mobad
{
    public class NativeData
    {
        public string title;
        public string desc;
        public string iconUrl;
        public string imgUrl;
        public string logoUrl;

        public void OnShow() => Debug.Log("[oppo] native ad shown: " + title);

        public void OnClick() => Debug.Log("[oppo] native ad clicked: " + title);
    }

    public static class Manager
    {
        /// <summary>No ad network, so no native ad to give.</summary>
        public static NativeData GetNative() => null;
    }

    public static class FileCache
    {
        /// <summary>No network: nothing is fetched and the callback is not called.</summary>
        public static void Get(string url, Action<Sprite> callback) => Debug.Log("[oppo] not fetched: " + url);
    }
}
