// Stand-in for the Unity engine (UnityEngine core): the player loop in virtual time (EngineLoop, not Unity API) and Time.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public const float FrameTime = 1f / 60f;
        public static event Action OnUpdate;

        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static readonly List<ScriptableObject> s_scriptables = new List<ScriptableObject>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        internal static readonly List<Timer> s_timers = new List<Timer>();
        static readonly List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly ConcurrentQueue<Action> s_posted = new ConcurrentQueue<Action>();
        static readonly List<Task> s_tracked = new List<Task>();
        internal static int s_suppressActivation, s_assetScope;
        internal static GameObject s_pendingOwner;
        internal static string s_pendingScene;

        internal sealed class Timer { public MonoBehaviour owner; public string method; public double time; public float repeat; }

        public static bool IsQuitting { get; private set; }
        static bool s_quitRequested;
        internal static void RequestQuit() { if (s_inStep) s_quitRequested = true; else Quit(); }
        static bool s_inStep;

        public static void Post(Action action) { if (action != null) s_posted.Enqueue(action); }
        public static void Track(Task task) { if (task != null) lock (s_tracked) s_tracked.Add(task); }

        /// <summary>Objects created inside build() are prefab assets: no lifecycle, not in any scene, not found; Instantiate gives live clones.</summary>
        public static GameObject Prefab(Func<GameObject> build)
        {
            s_assetScope++;
            try { return build(); } finally { s_assetScope--; }
        }

        /// <summary>Sends OnApplicationPause(paused) then OnApplicationFocus(!paused) to every active script.</summary>
        public static void SetPaused(bool paused)
        {
            foreach (var mb in s_behaviours.ToArray()) if (mb.isActiveAndEnabled) Call(mb, "OnApplicationPause", paused);
            foreach (var mb in s_behaviours.ToArray()) if (mb.isActiveAndEnabled) Call(mb, "OnApplicationFocus", !paused);
        }

        public static void Run(float seconds)
        {
            int n = (int)Math.Ceiling(seconds / FrameTime - 1e-3);
            for (int i = 0; i < n; i++) Step();
        }

        public static void Step()
        {
            if (s_inStep) throw new InvalidOperationException("EngineLoop.Step is not reentrant");
            s_inStep = true;
            try { StepFrame(); } finally { s_inStep = false; }
            if (s_quitRequested) { s_quitRequested = false; Quit(); }
        }

        /// <summary>
        /// There is no FixedUpdate step, so FixedUpdate methods are never called, unlike in Unity's
        /// player loop.
        /// </summary>
        static void StepFrame()
        {
            // (1) external work
            Task[] tasks;
            lock (s_tracked) { tasks = s_tracked.ToArray(); s_tracked.Clear(); }
            if (tasks.Length > 0)
            {
                try { if (!Task.WaitAll(tasks, TimeSpan.FromSeconds(30))) Debug.LogWarning("EngineLoop: external work still running after 30 s"); }
                catch (AggregateException) { }
            }
            // (2) posted actions
            for (int n = s_posted.Count; n > 0 && s_posted.TryDequeue(out var a); n--) Guard(a);
            // (3) scene change
            if (s_pendingScene != null) { var s = s_pendingScene; s_pendingScene = null; SceneManagement.SceneManager.LoadSceneNow(s); }
            // (4) Start
            for (bool more = true; more;)
            {
                more = false;
                foreach (var mb in s_behaviours.ToArray())
                {
                    if (mb.m_started || mb.m_destroyed || !mb.isActiveAndEnabled) continue;
                    mb.m_started = true; more = true;
                    var m = FindMethod(mb.GetType(), "Start", 0);
                    if (m == null) continue;
                    object r = Invoke(mb, m, null);
                    if (r is IEnumerator e && mb.isActiveAndEnabled) mb.StartCoroutine(e);
                }
            }
            // (5) Update
            CallAll("Update");
            // (6) coroutines
            RunCoroutines(false);
            // (7) subscribers (UniRx, DOTween)
            var upd = OnUpdate;
            if (upd != null) foreach (Action d in upd.GetInvocationList()) Guard(d);
            // (8) LateUpdate
            CallAll("LateUpdate");
            // (9) Invoke timers
            foreach (var t in s_timers.ToArray())
            {
                if (!s_timers.Contains(t)) continue;
                if (t.owner.m_destroyed) { s_timers.Remove(t); continue; }
                if (Time.s_time + 1e-6 < t.time) continue;
                if (t.repeat > 0f) t.time += t.repeat; else s_timers.Remove(t);
                if (!CallByName(t.owner, t.method, null)) Debug.LogError($"Trying to Invoke method: {t.owner.GetType().Name}.{t.method} couldn't be called.");
            }
            // OnGUI runs once per frame here, while Unity calls it once per GUI event, often
            // several times a frame.
            CallAll("OnGUI");
            // (10) end of frame
            RunCoroutines(true);
            // (11) deferred Destroy
            foreach (var kv in s_destroyQueue.ToArray())
                if (kv.Value <= Time.s_time + 1e-6) { s_destroyQueue.Remove(kv); Object.DestroyNow(kv.Key, true); }
            Input.EndFrame();
            Time.Advance();
            s_objects.RemoveAll(o => o.m_destroyed);
            s_behaviours.RemoveAll(o => o.m_destroyed);
            s_coroutines.RemoveAll(c => c.m_done);
        }

        static void CallAll(string name)
        {
            foreach (var mb in s_behaviours.ToArray())
            {
                if (!mb.m_started || mb.m_destroyed || !mb.isActiveAndEnabled) continue;
                var m = FindMethod(mb.GetType(), name, 0);
                if (m != null) Invoke(mb, m, null);
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in s_coroutines.ToArray())
            {
                if (c.m_done) continue;
                var go = c.m_owner.m_gameObject;
                if (c.m_owner.m_destroyed || go == null || !go.activeInHierarchy) { c.Stop(); continue; }
                if (endOfFrame ? c.m_endOfFrame : c.Ready) c.Advance();
            }
        }

        internal static void ScheduleDestroy(Object obj, float time) => s_destroyQueue.Add(new KeyValuePair<Object, float>(obj, time));

        internal static void AddTimer(MonoBehaviour mb, string method, float time, float repeat) =>
            s_timers.Add(new Timer { owner = mb, method = method, time = Time.s_time + Math.Max(0f, time), repeat = repeat });

        // ---- lifecycle ----
        internal static void Activate(Component c)
        {
            if (c.m_destroyed || !c.m_gameObject.activeInHierarchy) return;
            if (c is MonoBehaviour mb && !mb.m_awoken)
            {
                mb.m_awoken = true;
                Call(mb, "Awake");
            }
            if (c is Behaviour b) Refresh(b);
        }

        internal static void Refresh(Behaviour b)
        {
            bool want = b.m_enabled && !b.m_destroyed && b.m_gameObject != null && b.m_gameObject.activeInHierarchy && (!(b is MonoBehaviour m) || m.m_awoken);
            if (want == b.m_onEnableCalled) return;
            b.m_onEnableCalled = want;
            if (b is MonoBehaviour mb) Call(mb, want ? "OnEnable" : "OnDisable");
        }

        // brings every component under go in line with its active state
        internal static void UpdateTree(GameObject go)
        {
            if (s_suppressActivation > 0 || go == null || go.m_destroyed) return;
            bool active = go.activeInHierarchy;
            foreach (var c in go.m_components.ToArray())
            {
                if (active) Activate(c);
                else { if (c is Behaviour b) Refresh(b); if (c is MonoBehaviour mb) mb.StopAllCoroutines(); }
            }
            foreach (var ch in go.m_transform.m_children.ToArray()) UpdateTree(ch.m_gameObject);
        }

        // ---- reflection calls ----
        static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static MethodInfo FindMethod(Type type, string name, int argc)
        {
            var key = (type, name, argc);
            if (s_methods.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length == argc && !mi.IsGenericMethodDefinition) { m = mi; break; }
            return s_methods[key] = m;
        }

        internal static void Call(object mb, string name, object arg = null)
        {
            var m = FindMethod(mb.GetType(), name, arg == null ? 0 : 1);
            if (m != null) Invoke(mb, m, arg == null ? null : new[] { arg });
        }

        internal static bool CallByName(MonoBehaviour mb, string name, object arg)
        {
            var m = (arg != null ? FindMethod(mb.GetType(), name, 1) : null) ?? FindMethod(mb.GetType(), name, 0);
            if (m == null) return false;
            Invoke(mb, m, m.GetParameters().Length == 0 ? null : new[] { arg });
            return true;
        }

        static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        static void Guard(Action a)
        {
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }

        // ---- quit / reset ----
        public static void Quit()
        {
            if (IsQuitting) return;
            IsQuitting = true;
            foreach (var mb in s_behaviours.ToArray()) if (!mb.m_destroyed && mb.m_awoken) Call(mb, "OnApplicationQuit");
            Application.RaiseQuitting();
            foreach (var go in s_objects.ToArray()) if (!go.m_destroyed && go.m_transform.m_parent == null) Object.DestroyNow(go, true);
        }

        public static void Reset()
        {
            foreach (var go in s_objects.ToArray()) if (!go.m_destroyed && go.m_transform.m_parent == null) Object.DestroyNow(go, false);
            foreach (var so in s_scriptables) so.m_destroyed = true;
            s_objects.Clear(); s_behaviours.Clear(); s_scriptables.Clear(); s_coroutines.Clear(); s_timers.Clear(); s_destroyQueue.Clear();
            while (s_posted.TryDequeue(out _)) { }
            lock (s_tracked) s_tracked.Clear();
            OnUpdate = null;
            s_pendingScene = null; s_suppressActivation = 0; s_assetScope = 0;
            IsQuitting = s_quitRequested = false;
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            PlayerPrefs.Forget();
            Input.ResetAll();
            Time.ResetAll();
            Random.InitState(0);
            Resources.ClearCache();
            SceneManagement.SceneManager.ResetActive();
        }
    }

    public static class Time
    {
        internal static double s_time, s_unscaled, s_levelLoad;
        static float s_timeScale = 1f;
        public static float time => (float)s_time;
        public static float unscaledTime => (float)s_unscaled;
        /// <summary>
        /// Virtual unscaled time advanced by the loop, not wall-clock time since start as in Unity.
        /// </summary>
        public static float realtimeSinceStartup => (float)s_unscaled;
        public static double realtimeSinceStartupAsDouble => s_unscaled;
        public static float timeSinceLevelLoad => (float)(s_time - s_levelLoad);
        /// <summary>
        /// Every frame lasts exactly 1/60 s of virtual time, scaled by timeScale, not the measured
        /// frame time as in Unity.
        /// </summary>
        public static float deltaTime => EngineLoop.FrameTime * s_timeScale;
        public static float unscaledDeltaTime => EngineLoop.FrameTime;
        /// <summary>
        /// No smoothing here: it equals deltaTime.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// Same as time here, while Unity gives the time of the latest fixed step.
        /// </summary>
        public static float fixedTime => time;
        /// <summary>
        /// Stored only, because the fixed frame length never reaches it.
        /// </summary>
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static int frameCount { get; private set; }
        public static float timeScale { get => s_timeScale; set => s_timeScale = Math.Max(0f, value); }

        internal static void Advance() { s_time += EngineLoop.FrameTime * s_timeScale; s_unscaled += EngineLoop.FrameTime; frameCount++; }
        internal static void ResetAll() { s_time = s_unscaled = s_levelLoad = 0; frameCount = 0; s_timeScale = 1f; }
    }
}
