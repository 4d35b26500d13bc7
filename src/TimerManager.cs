/*
 * Runs named countdown timers kept in one static dictionary, driven by the Update of a single
 * hidden GameObject. Add creates that driver lazily and stores the timer under its name, replacing
 * any earlier timer with that name. Each frame subtracts Time.deltaTime and fires timers that
 * reach zero or below, re-arming repeating ones and removing one-shot ones before their callback
 * runs. When the driver is destroyed, OnDestroy clears the dictionary and the static reference, so
 * the next Add builds a new driver.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 按名字管理的计时器，走游戏时间（Time.deltaTime，受 timeScale 影响）。
/// 第一次加计时器时创建一个隐藏物体 "TimerManager" 每帧驱动；该物体被销毁（换场景）时计时器一起清空。
/// 同名计时器再加一次会替换旧的。
/// </summary>
public class TimerManager : MonoBehaviour
{
    private class Timer
    {
        public float interval;
        public float time;
        public bool repeat;
        public Action<object[]> callback;
        public object[] args;
    }

    private static TimerManager driver;
    private static Dictionary<string, Timer> timers = new Dictionary<string, Timer>();

    /// <summary>
    /// seconds 秒后调用一次 callback(args)，然后计时器自动移除
    /// </summary>
    public static void AddDelayTimer(string name, float seconds, Action<object[]> callback, params object[] args)
    {
        Add(name, new Timer { interval = seconds, time = seconds, repeat = false, callback = callback, args = args });
    }

    /// <summary>
    /// 每 seconds 秒调用一次 callback，直到 Destroy(name)
    /// </summary>
    public static void AddTimerRepeat(string name, float seconds, Action<object[]> callback, params object[] args)
    {
        Add(name, new Timer { interval = seconds, time = seconds, repeat = true, callback = callback, args = args });
    }

    public static bool IsHaveTimer(string name)
    {
        return timers.ContainsKey(name);
    }

    /// <summary>
    /// 移除计时器，没有这个名字时什么也不做
    /// </summary>
    public static void Destroy(string name)
    {
        timers.Remove(name);
    }

    private static void Add(string name, Timer timer)
    {
        if (driver == null)
        {
            timers.Clear();
            driver = new GameObject("TimerManager").AddComponent<TimerManager>();
        }
        timers[name] = timer;
    }

    private void Update()
    {
        // 回调里可能增删计时器，所以遍历名字的副本，并确认计时器还是同一个
        foreach (var name in new List<string>(timers.Keys))
        {
            Timer timer;
            if (!timers.TryGetValue(name, out timer))
            {
                continue;
            }
            timer.time -= Time.deltaTime;
            if (timer.time > 0)
            {
                continue;
            }
            if (timer.repeat)
            {
                // Adding the interval, rather than resetting to it, keeps the overshoot: with
                // interval 1 and time at -0.2, the next fire is 0.8 s away. A timer fires at most
                // once per frame, so an interval shorter than a frame falls behind.
                timer.time += timer.interval;
            }
            else
            {
                // Removing before the callback lets the callback add a new timer under the same
                // name without that timer being dropped afterwards.
                timers.Remove(name);
            }
            timer.callback(timer.args);
        }
    }

    private void OnDestroy()
    {
        // Only the registered driver clears the timers; destroying any other TimerManager instance
        // leaves them running.
        if (driver == this)
        {
            timers.Clear();
            driver = null;
        }
    }
}
