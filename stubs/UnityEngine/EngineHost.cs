// Stand-in for the Unity player's host side: EngineHost runs frames (Start, FixedUpdate, Update,
// coroutines, LateUpdate, rendering messages, end-of-frame coroutines, deferred Destroy) with no
// wall clock, and holds the input that Input reads. Time, Input, Debug and Application read it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal struct PendingInvoke
        {
            public MonoBehaviour owner;
            public string method;
            public double time;
        }

        private static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        private static readonly List<(Object target, double time)> destroys = new List<(Object, double)>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        internal static int frameCount;
        internal static bool inStep, inEndOfFrame, suspendLifecycle, buildingAsset;
        internal static double time, unscaledTime;
        internal static float deltaTime, unscaledDeltaTime, timeScale = 1f;

        internal static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>();
        internal static readonly HashSet<string> buttonsHeld = new HashSet<string>(), buttonsDown = new HashSet<string>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        /// <summary>Run once a frame after Update with the scaled and unscaled delta (DOTween's stand-in).</summary>
        internal static event Action<float, float> Tick;
        /// <summary>Clears the other stand-ins' statics.</summary>
        internal static event Action Cleared;

        /// <summary>Runs one frame of deltaTime seconds.</summary>
        public static void Step(float deltaTime)
        {
            inStep = true;
            try
            {
                frameCount++;
                unscaledDeltaTime = deltaTime;
                EngineHost.deltaTime = deltaTime * timeScale;
                time += EngineHost.deltaTime;
                unscaledTime += deltaTime;

                foreach (MonoBehaviour mb in Live(false))
                {
                    if (mb.started || !mb.isActiveAndEnabled) continue;
                    mb.started = true;
                    Call(mb, "Start");
                }
                // Unlike Unity, FixedUpdate runs exactly once per frame. Physics then steps by
                // this frame's scaled delta, not by a fixed timestep, so Time.deltaTime read in
                // FixedUpdate is the frame's delta.
                Broadcast("FixedUpdate");
                Physics.Simulate(EngineHost.deltaTime);
                Broadcast("Update");
                RunCoroutines(false);
                RunInvokes();
                Tick?.Invoke(EngineHost.deltaTime, unscaledDeltaTime);
                Broadcast("LateUpdate");
                Render();
                inEndOfFrame = true;
                RunCoroutines(true);
                inEndOfFrame = false;
                // Scheduled destroys run only here, after rendering and end-of-frame coroutines.
                // Unity removes destroyed objects after the Update loop but before rendering.
                RunDestroys();
            }
            finally
            {
                inStep = false;
                inEndOfFrame = false;
                keysDown.Clear();
                buttonsDown.Clear();
            }
            SceneManagement.SceneManager.LoadPending();
        }

        /// <summary>Runs frames of 1/60 s until the given seconds have passed.</summary>
        public static void Run(float seconds)
        {
            int frames = Mathf.CeilToInt(seconds * 60f - 0.001f);
            for (int i = 0; i < frames; i++) Step(1f / 60f);
        }

        /// <summary>Destroys every object, persistent ones too, and clears the engine's statics.</summary>
        public static void Reset()
        {
            // What OnDisable or OnDestroy makes while the rest goes is destroyed in the next pass.
            for (int pass = 0; pass < 5 && objects.Count > 0; pass++)
            {
                foreach (GameObject go in objects.ToArray())
                {
                    if (go.destroyed || go.transform.parent != null) continue;
                    try { DestroyNow(go); }
                    catch (Exception e) { Console.WriteLine("Reset: " + e.Message); }
                }
            }
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroys.Clear();
            frameCount = 0;
            time = unscaledTime = 0;
            deltaTime = unscaledDeltaTime = 0f;
            timeScale = 1f;
            keysHeld.Clear(); keysDown.Clear();
            buttonsHeld.Clear(); buttonsDown.Clear();
            axes.Clear();
            Random.InitState(0);
            Cleared?.Invoke();
        }

        public static void SetKey(KeyCode key, bool held) => SetHeld(keysHeld, keysDown, key, held);
        public static void SetButton(string buttonName, bool held) => SetHeld(buttonsHeld, buttonsDown, buttonName, held);
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;

        private static void SetHeld<T>(HashSet<T> held, HashSet<T> down, T key, bool value)
        {
            if (value && held.Add(key)) down.Add(key);
            if (!value) held.Remove(key);
        }

        internal static IEnumerable<GameObject> Objects() => objects.Where(o => !o.destroyed).ToArray();

        internal static void Register(GameObject go)
        {
            if (!go.isAsset) objects.Add(go);
        }

        private static MonoBehaviour[] Live(bool startedOnly) =>
            objects.Where(o => !o.destroyed && o.activeInHierarchy)
                .SelectMany(o => o.components.OfType<MonoBehaviour>())
                .Where(mb => mb.enabled && (!startedOnly || mb.started)).ToArray();

        private static void Broadcast(string message)
        {
            foreach (MonoBehaviour mb in Live(true))
                if (!mb.destroyed && mb.isActiveAndEnabled) Call(mb, message);
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            for (bool progressed = true; progressed;)
            {
                progressed = false;
                foreach (Coroutine c in coroutines.ToArray())
                {
                    if (!c.Ready(endOfFrame)) continue;
                    c.Advance();
                    progressed = true;
                }
            }
            coroutines.RemoveAll(c => c.done);
        }

        private static void RunInvokes()
        {
            foreach (PendingInvoke invoke in invokes.Where(i => i.time <= time).ToArray())
            {
                invokes.Remove(invoke);
                if (!invoke.owner.destroyed) Call(invoke.owner, invoke.method);
            }
        }

        private static void Render()
        {
            foreach (Camera camera in objects.Where(o => !o.destroyed && o.activeInHierarchy).SelectMany(o => o.GetComponents<Camera>()).ToArray())
            {
                if (!camera.enabled) continue;
                GameObject go = camera.gameObject;
                go.SendMessage("OnPreRender", SendMessageOptions.DontRequireReceiver);
                var source = RenderTexture.GetTemporary(camera.pixelWidth, camera.pixelHeight, 24);
                foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray())
                    if (mb.isActiveAndEnabled) Call(mb, "OnRenderImage", new object[] { source, null });
                RenderTexture.ReleaseTemporary(source);
                go.SendMessage("OnPostRender", SendMessageOptions.DontRequireReceiver);
            }
        }

        private static void RunDestroys()
        {
            foreach (var pending in destroys.Where(d => d.time <= time).ToArray())
            {
                destroys.Remove(pending);
                if (!pending.target.destroyed) DestroyNow(pending.target);
            }
        }

        internal static void ScheduleDestroy(Object target, float delay) => destroys.Add((target, time + delay));

        internal static void DestroyNow(Object target)
        {
            switch (target)
            {
                case GameObject go:
                    if (go.activeInHierarchy) Disable(go);
                    DestroyTree(go);
                    go.transform.parent?.children.Remove(go.transform);
                    break;
                case Component c:
                    if (c is MonoBehaviour mb && mb.awoken)
                    {
                        if (mb.isActiveAndEnabled) Call(mb, "OnDisable");
                        Call(mb, "OnDestroy");
                        Stop(mb);
                    }
                    c.destroyed = true;
                    c.gameObject.components.Remove(c);
                    break;
                default:
                    target.destroyed = true;
                    break;
            }
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray())
            {
                if (mb.awoken) Call(mb, "OnDestroy");
                Stop(mb);
                mb.destroyed = true;
            }
            foreach (Component c in go.components) c.destroyed = true;
            go.destroyed = true;
            objects.Remove(go);
        }

        private static void Stop(MonoBehaviour mb)
        {
            mb.StopAllCoroutines();
            mb.CancelInvoke();
        }

        /// <summary>Awake and OnEnable for a component added to an active object.</summary>
        internal static void Awaken(Component component)
        {
            if (!(component is MonoBehaviour mb) || mb.awoken) return;
            mb.awoken = true;
            Call(mb, "Awake");
            if (!mb.destroyed && mb.isActiveAndEnabled) Call(mb, "OnEnable");
        }

        internal static void AwakenTree(GameObject root)
        {
            if (root.activeInHierarchy) Enable(root);
        }

        internal static void ActivationChanged(GameObject go, bool wasActive)
        {
            if (suspendLifecycle || go.isAsset) return;
            bool active = go.activeInHierarchy;
            if (active == wasActive) return;
            if (active) Enable(go);
            else Disable(go);
        }

        private static void Enable(GameObject go)
        {
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray())
            {
                if (mb.destroyed || !go.activeInHierarchy) continue;
                if (!mb.awoken) Awaken(mb);
                else if (mb.enabled) Call(mb, "OnEnable");
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Enable(child.gameObject);
        }

        private static void Disable(GameObject go)
        {
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray())
            {
                if (mb.awoken && mb.enabled) Call(mb, "OnDisable");
                mb.StopAllCoroutines();
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Disable(child.gameObject);
        }

        internal static bool Call(MonoBehaviour mb, string message) => Call(mb, message, null, false);

        internal static bool Call(MonoBehaviour mb, string message, object value, bool withValue)
        {
            object[] args = value is object[] many ? many : new[] { value };
            return Call(mb, message, withValue ? args : Array.Empty<object>());
        }

        /// <summary>Calls a message method found by reflection, as Unity does; a coroutine method is started.</summary>
        private static bool Call(MonoBehaviour mb, string message, object[] args)
        {
            MethodInfo method = Find(mb.GetType(), message, args.Length) ?? (args.Length == 1 ? Find(mb.GetType(), message, 0) : null);
            if (method == null) return false;
            object result;
            try
            {
                result = method.Invoke(mb, method.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            if (result is System.Collections.IEnumerator routine) mb.StartCoroutine(routine);
            return true;
        }

        private static MethodInfo Find(Type type, string name, int parameters)
        {
            if (methods.TryGetValue((type, name, parameters), out MethodInfo cached)) return cached;
            MethodInfo found = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                found = t.GetMethods(AnyInstance | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters && !m.IsGenericMethod);
            return methods[(type, name, parameters)] = found;
        }
    }

    public static class Time
    {
        public static float deltaTime => EngineHost.deltaTime;
        public static float unscaledDeltaTime => EngineHost.unscaledDeltaTime;
        public static double timeAsDouble => EngineHost.time;
        public static int frameCount => EngineHost.frameCount;
        public static float timeScale { get => EngineHost.timeScale; set => EngineHost.timeScale = value; }
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => EngineHost.keysHeld.Contains(key);
        public static bool GetKeyDown(KeyCode key) => EngineHost.keysDown.Contains(key);
        public static bool GetButtonDown(string buttonName) => EngineHost.buttonsDown.Contains(buttonName);

        /// <summary>-1, 0 or 1, as a keyboard gives.</summary>
        public static float GetAxisRaw(string axisName) =>
            EngineHost.axes.TryGetValue(axisName, out float v) ? Mathf.Sign(v) * Mathf.CeilToInt(Mathf.Abs(v)) : 0f;
    }

    public enum KeyCode
    {
        /// <summary>
        /// This enum has only five keys, numbered 0 to 4. Unity's KeyCode gives these keys other
        /// numbers, so a stored key number does not carry over between the two.
        /// </summary>
        LeftShift,
        I,
        M,
        N,
        P
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
    }

    public enum RuntimePlatform
    {
        /// <summary>
        /// This enum has only three platforms, numbered 0 to 2. Their numbers differ from Unity's
        /// RuntimePlatform values.
        /// </summary>
        LinuxPlayer,
        Android,
        IPhonePlayer
    }

    public static class Application
    {
        /// <summary>
        /// platform and isEditor are fixed values, whatever the host. Unity reports the platform
        /// that is actually running, and isEditor is true inside the editor.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;

        /// <summary>GALLANIX_PERSISTENT_DATA_PATH points it elsewhere, so tests keep apart.</summary>
        public static string persistentDataPath =>
            Environment.GetEnvironmentVariable("GALLANIX_PERSISTENT_DATA_PATH")
            ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Gallanix");

        /// <summary>
        /// This is the folder of the running assembly, not the player data folder that Unity's
        /// dataPath points to.
        /// </summary>
        public static string dataPath => AppContext.BaseDirectory;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
        public AddComponentMenu(string menuName, int order) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class PropertyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : PropertyAttribute
    {
        public readonly float min;
        public readonly float max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }
}
