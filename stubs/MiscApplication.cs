// Stand-in for the Unity engine: Application, Screen, LayerMask, KeyCode, SceneManager and the Android Java bridge.
using System;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        /// <summary>The vendor service stand-in answers locally, so the device counts as connected.</summary>
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static void LoadLevel(int index) => SceneManagement.SceneManager.LoadScene(index);
    }

    public static class Screen
    {
        public static int width = 1080;
        public static int height = 1920;
    }

    public static class LayerMask
    {
        static readonly string[] names = new string[32];
        static LayerMask()
        {
            names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[4] = "Water"; names[5] = "UI";
            names[8] = "Road";
        }
        public static int NameToLayer(string name) => Array.IndexOf(names, name);
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        LeftShift = 304, Mouse0 = 323, Mouse1, Mouse2,
    }

    /// <summary>Android's Java bridge: nothing to call here, so calls are only logged.</summary>
    public class AndroidJavaClass : IDisposable
    {
        readonly string className;
        public AndroidJavaClass(string className) { this.className = className; }
        public void CallStatic(string method, params object[] args) => Debug.Log($"AndroidJava {className}.{method}({string.Join(", ", args)})");
        public void Dispose() { }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Set by the host: builds the scene's objects (what Unity loads from the scene file).</summary>
        public static Action SceneBuilder;

        // The game has one scene: every load clears it (keeping DontDestroyOnLoad objects) and builds it again.
        public static void LoadScene(int buildIndex)
        {
            EngineLoop.ClearScene();
            SceneBuilder?.Invoke();
        }
    }
}
