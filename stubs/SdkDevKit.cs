// Stand-in for the vendor SDK: TJ.DevKit, the callback events every SDK request answers with.
using System;
using System.Collections.Generic;

namespace TJ.DevKit
{
    public enum EventType
    {
        发放奖励,
        不发奖励,
        成功,
        失败,
        取消,
        曝光,
        关闭,
        结束
    }

    /// <summary>The callbacks of one request, by event; the caller adds them, the stand-in calls them.</summary>
    public class Callbacks : Dictionary<EventType, Delegate>
    {
        public void Add(EventType type, Action callback) => base.Add(type, callback);

        public void Add(EventType type, Action<List<TJ.IAP.Param>> callback) => base.Add(type, callback);

        internal void Call(EventType type)
        {
            if (TryGetValue(type, out Delegate d)) ((Action)d)();
        }

        internal void Call<T>(EventType type, T arg)
        {
            if (TryGetValue(type, out Delegate d)) ((Action<T>)d)(arg);
        }
    }
}
