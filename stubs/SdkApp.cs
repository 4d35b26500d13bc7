// Stand-in for the vendor SDK: app info (TJApp, TJ.APP), remote config (TJCfg) and analytics (TJGsa).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class TJApp
{
    public static string channel
    {
        get => TJ.APP.Api.channel;
        set => TJ.APP.Api.channel = value;
    }

    public static void ShowToast(string text) => Debug.Log("[toast] " + text);
}

/// <summary>Remote config: no service, so no remote values; adOpen comes from env TJ_AD_OPEN.</summary>
public static class TJCfg
{
    public static bool adOpen = Environment.GetEnvironmentVariable("TJ_AD_OPEN")?.ToLowerInvariant() is not ("0" or "false");

    public static void WaitForData(Action callback) => callback();

    /// <summary>An object with none of its fields set: nothing came from the server.</summary>
    public static T GetOnlineParam<T>() where T : new() => new T();
}

/// <summary>Analytics: events are logged.</summary>
public static class TJGsa
{
    public class Param
    {
        public string id;
        public Dictionary<string, string> dic = new Dictionary<string, string>();
    }

    public static void Event(Param param) =>
        Debug.Log("[event] " + param.id + string.Concat(param.dic.Select(kv => " " + kv.Key + "=" + kv.Value)));
}

namespace TJ.APP
{
    public static class Api
    {
        public static string channel = Environment.GetEnvironmentVariable("TJ_CHANNEL") ?? "default";

        public static void UserAgreement() => Debug.Log("[TJ] open user agreement");

        public static void PrivacyPolicy() => Debug.Log("[TJ] open privacy policy");
    }
}
