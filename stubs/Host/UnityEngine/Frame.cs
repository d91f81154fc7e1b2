// Stand-in for UnityEngine (not the real library): the frame loop (HostFrame), Time, Debug, HostLog, Input, Screen, Application.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Drives the behaviours' lifecycle one frame at a time: Refresh sends Awake and OnEnable as
    /// objects go live and records them, and Tick starts the pending ones, runs the FixedUpdate
    /// steps the clock allows, then Update, LateUpdate, network sync and OnGUI in execution order,
    /// then the due destroys, the input reset and the clock advance.
    /// </summary>
    public static class HostFrame
    {
        private static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();
        private static readonly List<(Object obj, float at)> destroys = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();
        private static float nextFixed;

        // Creates an asset (prefab) root: its behaviours get no lifecycle messages and it isn't a scene object.
        public static GameObject NewAsset(string name)
        {
            var go = new GameObject(name);
            go.hostAssetRoot = true;
            return go;
        }

        // Copies a tree as an asset (prefab): nothing of the copy wakes.
        public static GameObject InstantiateAsset(GameObject original, string name)
        {
            var map = new Dictionary<Object, Object>();
            var copy = HostClone.CopyTree(original, map);
            copy.hostAssetRoot = true;
            copy.name = name;
            HostClone.RemapAll(map);
            return copy;
        }

        // A scene load: every scene object not kept with DontDestroyOnLoad is gone at once.
        public static void LoadScene()
        {
            foreach (var go in GameObject.hostAll.ToArray())
                if (go && go.hostTransform.hostParent == null && !go.HostIsAsset && !go.hostKeep) go.HostDestroyNow();
        }

        // Runs one frame.
        public static void Tick()
        {
            StartPending();
            float frameDt = Time.deltaTime;
            // Unlike Unity, which limits the catch-up with Time.maximumDeltaTime, this loop puts
            // no cap on fixed steps per frame.
            while (nextFixed <= Time.time + 1e-5f)
            {
                Time.fixedTime = nextFixed;
                Time.inFixedTimeStep = true;
                foreach (var mb in Snapshot()) if (Ticks(mb)) Send(mb, "FixedUpdate");
                Time.inFixedTimeStep = false;
                nextFixed += Time.fixedDeltaTime;
            }
            foreach (var mb in Snapshot()) if (Ticks(mb)) Send(mb, "Update");
            foreach (var mb in Snapshot()) if (Ticks(mb)) Send(mb, "LateUpdate");
            Networking.NetworkServer.HostSync();
            GUI.HostBeginFrame();
            foreach (var mb in Snapshot()) if (Ticks(mb)) Send(mb, "OnGUI");
            RunDestroys();
            Input.HostEndFrame();
            Time.HostAdvance(frameDt);
        }

        public static void Tick(int frames) { for (int i = 0; i < frames; i++) Tick(); }

        private static bool Ticks(MonoBehaviour mb) => mb.hostEnabledCalled && mb.hostStarted && !mb.hostDestroyed;

        private static void StartPending()
        {
            foreach (var mb in Snapshot())
            {
                if (!mb.hostEnabledCalled || mb.hostStarted || mb.hostDestroyed) continue;
                mb.hostStarted = true;
                Send(mb, "Start");
            }
        }

        private static List<MonoBehaviour> Snapshot() => live.OrderBy(mb => Order(mb.GetType())).ToList();

        private static int Order(Type t)
        {
            if (!orders.TryGetValue(t, out int o))
                orders[t] = o = (t.GetCustomAttribute<DefaultExecutionOrder>(false)?.order) ?? 0;
            return o;
        }

        // A new behaviour (AddComponent or Instantiate): Awake and OnEnable at once when its object is live.
        internal static void Arrive(MonoBehaviour mb) => Refresh(mb);

        internal static void RefreshTree(GameObject go)
        {
            foreach (var g in go.HostTree(true).ToList())
                foreach (var c in g.hostComponents.ToArray())
                    if (c is MonoBehaviour mb) Refresh(mb);
        }

        // Brings a behaviour's Awake/OnEnable/OnDisable up to date with its object's state.
        internal static void Refresh(MonoBehaviour mb)
        {
            if (mb.hostDestroyed || mb.hostGameObject == null) return;
            var go = mb.hostGameObject;
            bool live = go.activeInHierarchy && !go.HostIsAsset;
            if (live && !mb.hostAwoken)
            {
                mb.hostAwoken = true;
                HostFrame.live.Add(mb);
                Send(mb, "Awake");
                if (mb.hostDestroyed) return;
            }
            bool shouldEnable = live && mb.enabled;
            if (shouldEnable && !mb.hostEnabledCalled)
            {
                mb.hostEnabledCalled = true;
                Send(mb, "OnEnable");
            }
            else if (!shouldEnable && mb.hostEnabledCalled)
            {
                mb.hostEnabledCalled = false;
                Send(mb, "OnDisable");
            }
        }

        // The behaviour goes away: OnDisable, OnDestroy.
        internal static void Leave(MonoBehaviour mb)
        {
            if (mb.hostEnabledCalled)
            {
                mb.hostEnabledCalled = false;
                Send(mb, "OnDisable");
            }
            if (mb.hostAwoken) Send(mb, "OnDestroy");
            live.Remove(mb);
        }

        internal static void QueueDestroy(Object obj, float delay) => destroys.Add((obj, Time.time + delay));

        // The frame's end for what runs outside a tick (the load, a typed command): the destroys it asked for.
        public static void RunDestroys()
        {
            var due = destroys.Where(d => d.at <= Time.time + 1e-5f).ToList();
            destroys.RemoveAll(d => d.at <= Time.time + 1e-5f);
            foreach (var d in due) if (d.obj) d.obj.HostDestroyNow();
        }

        // Calls a parameterless message (public or not, inherited too) if the object's class has one.
        // An exception is printed as the engine does, and the frame goes on.
        public static void Send(object target, string message)
        {
            var m = FindMessage(target.GetType(), message);
            if (m == null) return;
            try
            {
                // An IEnumerator message such as Start only creates its iterator here, so none of
                // its body runs, unlike Unity, which starts it as a coroutine.
                m.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        private static MethodInfo FindMessage(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out var found)) return found;
            MethodInfo m = null;
            for (var t = type; t != null && m == null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
            return messages[(type, name)] = m;
        }
    }

    public static class Time
    {
        /// <summary>
        /// Every frame lasts a fixed 1/60 s here, unlike Unity, where deltaTime follows the
        /// measured frame time.
        /// </summary>
        private static float dt = 1f / 60f;
        private static float now;
        public static bool inFixedTimeStep { get; internal set; }

        public static float timeScale { get; set; } = 1f;
        /// <summary>
        /// Unity's default fixed step is 0.02 s, not 1/60 s.
        /// </summary>
        public static float fixedDeltaTime { get; set; } = 1f / 60f;
        public static float fixedTime { get; internal set; }
        public static float time => inFixedTimeStep ? fixedTime : now;
        public static float deltaTime => inFixedTimeStep ? fixedDeltaTime : dt * timeScale;
        public static float unscaledDeltaTime => dt;
        public static int frameCount { get; private set; }

        internal static void HostAdvance(float frameDt)
        {
            now += frameDt;
            frameCount++;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message?.ToString() ?? "Null");
        public static void LogWarning(object message) => Console.Out.WriteLine("[Warning] " + (message?.ToString() ?? "Null"));
        public static void LogError(object message) => Console.Out.WriteLine("[Error] " + (message?.ToString() ?? "Null"));
        // The exception and its stack, without the host's reflection frames.
        public static void LogException(Exception exception) =>
            LogError(string.Join("\n", exception.ToString().Split('\n').Select(l => l.TrimEnd('\r'))
                .Where(l => !l.Contains(" System.Reflection.") && !l.Contains(" UnityEngine.HostFrame."))));
    }

    // Every visible game result is printed through here as "[game] text".
    public static class HostLog
    {
        public static void Game(string text) => Console.Out.WriteLine("[game] " + text);
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920×1080 and settable here, unlike Unity, where these are read-only and give
        /// the window's size.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    // Keys are pressed and released by the host (the start's press/release commands); GetKeyDown is true for the
    // frame after the press.
    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        /// <summary>
        /// Set by the host here; in Unity both are read-only and come from the device.
        /// </summary>
        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }

        public static void HostSetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key)) down.Add(key);
            if (!pressed) held.Remove(key);
        }

        internal static void HostEndFrame()
        {
            down.Clear();
            mouseScrollDelta = Vector2.zero;
        }

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }
}
