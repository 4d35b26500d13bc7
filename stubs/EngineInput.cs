// Stand-in for the Unity engine: Input (state set by the host), Debug (to standard output) and inspector attributes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Keys and mouse buttons are held as set by the host; Down/Up hold for the one frame after the change.
    public static class Input
    {
        static readonly HashSet<int> held = new HashSet<int>(), down = new HashSet<int>(), up = new HashSet<int>(),
            nextDown = new HashSet<int>(), nextUp = new HashSet<int>();

        public static Vector3 mousePosition { get; set; }

        public static bool GetKey(KeyCode key) => held.Contains((int)key);
        public static bool GetKeyDown(KeyCode key) => down.Contains((int)key);
        public static bool GetKeyUp(KeyCode key) => up.Contains((int)key);
        public static bool GetMouseButtonDown(int button) => down.Contains(-1 - button);
        public static bool GetMouseButtonUp(int button) => up.Contains(-1 - button);

        public static void SetKey(KeyCode key, bool pressed) => Set((int)key, pressed);
        public static void SetMouseButton(int button, bool pressed) => Set(-1 - button, pressed);

        static void Set(int code, bool pressed)
        {
            if (pressed == held.Contains(code)) return;
            if (pressed) { held.Add(code); nextDown.Add(code); }
            else { held.Remove(code); nextUp.Add(code); }
        }

        internal static void NextFrame()
        {
            down.Clear(); up.Clear();
            down.UnionWith(nextDown); up.UnionWith(nextUp);
            nextDown.Clear(); nextUp.Clear();
        }

        internal static void Clear()
        {
            held.Clear(); down.Clear(); up.Clear(); nextDown.Clear(); nextUp.Clear();
            mousePosition = Vector3.zero;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message ?? "Null");
        public static void LogError(object message) => Console.Out.WriteLine("Error: " + message);
        public static void LogException(Exception exception)
        {
            // Unlike Unity, the exception is also kept in EngineLoop.Exceptions, and it is written
            // to standard output rather than to the console.
            EngineLoop.Exceptions.Add(exception);
            Console.Out.WriteLine(exception);
        }
    }

    public sealed class HideInInspector : Attribute { }
    public sealed class SerializeField : Attribute { }
    /// <summary>
    /// This stub ignores the header text; Unity's HeaderAttribute keeps it in its header field.
    /// </summary>
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
}
