// Stand-in for the Unity engine (UnityEngine.SceneManagement, UnityEngine.U2D, UnityEngine.Events and namespaces src only imports):
// scenes are builders registered by the host (RegisterScene/LoadSceneNow are not Unity API).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        internal Scene(string name, int buildIndex, int handle) { this.name = name; this.buildIndex = buildIndex; this.handle = handle; }
        public string name { get; }
        public int buildIndex { get; }
        public int handle { get; }
        /// <summary>
        /// In this stub isLoaded is true only for the active scene, unlike Unity, which reports
        /// true for any loaded scene.
        /// </summary>
        public bool isLoaded => handle != 0 && handle == SceneManager.GetActiveScene().handle;
        public string path => name == null ? null : "Assets/Scenes/" + name + ".unity";
        public bool IsValid() => handle != 0;
        public GameObject[] GetRootGameObjects()
        {
            var l = new List<GameObject>();
            foreach (var go in EngineLoop.s_objects) if (!go.m_destroyed && !go.m_isAsset && !go.m_dontDestroy && go.transform.parent == null) l.Add(go);
            return l.ToArray();
        }
        public bool Equals(Scene o) => handle == o.handle;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => handle;
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
    }

    public static class SceneManager
    {
        sealed class Entry { public int index; public string name; public Action build; }
        static readonly List<Entry> s_scenes = new List<Entry>();
        static Scene s_active;
        static int s_handles;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;
        public static int sceneCount => s_active.IsValid() ? 1 : 0;
        public static int sceneCountInBuildSettings => s_scenes.Count;

        /// <summary>Registers the builder that creates a scene's objects (not Unity API).</summary>
        public static void RegisterScene(int buildIndex, string name, Action build)
        {
            s_scenes.RemoveAll(e => e.index == buildIndex || e.name == name);
            s_scenes.Add(new Entry { index = buildIndex, name = name, build = build });
        }

        public static Scene GetActiveScene() => s_active;
        public static Scene GetSceneByName(string name) => s_active.name == name ? s_active : default;
        public static Scene GetSceneByBuildIndex(int index) => s_active.buildIndex == index ? s_active : default;
        public static Scene GetSceneAt(int index) => s_active;
        /// <summary>
        /// This stub never changes the active scene and only reports whether it already is active,
        /// unlike Unity, which makes a loaded scene active.
        /// </summary>
        public static bool SetActiveScene(Scene scene) => scene == s_active;

        static Entry Find(string name) => s_scenes.Find(e => e.name == name || (name != null && e.name == System.IO.Path.GetFileNameWithoutExtension(name)));
        static Entry Find(int index) => s_scenes.Find(e => e.index == index);

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        /// <summary>
        /// The mode is ignored here, so Additive replaces the current scene as Single does, unlike
        /// Unity, which keeps loaded scenes for Additive.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Request(Find(sceneName), sceneName);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Request(Find(sceneBuildIndex), "#" + sceneBuildIndex);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => RequestAsync(Find(sceneName), sceneName);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => RequestAsync(Find(sceneBuildIndex), "#" + sceneBuildIndex);

        static bool Request(Entry e, string asked)
        {
            if (e == null) { Debug.LogError($"Scene '{asked}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded."); return false; }
            EngineLoop.s_pendingScene = e.name;
            return true;
        }
        static AsyncOperation RequestAsync(Entry e, string asked)
        {
            if (!Request(e, asked)) return null;
            var op = new AsyncOperation();
            Action done = null;
            done = () => { sceneLoaded -= Handler; op.Complete(); };
            void Handler(Scene s, LoadSceneMode m) { if (s.name == e.name) done(); }
            sceneLoaded += Handler;
            return op;
        }

        /// <summary>Clears the scene at once (keeping DontDestroyOnLoad objects) and runs the scene's builder (not Unity API).</summary>
        public static void LoadSceneNow(string name)
        {
            var e = Find(name);
            if (e == null) { Request(null, name); return; }
            var old = s_active;
            foreach (var go in EngineLoop.s_objects.ToArray())
                if (!go.m_destroyed && !go.m_isAsset && !go.m_dontDestroy && go.transform.parent == null) Object.DestroyNow(go, true);
            if (old.IsValid()) Guard(() => sceneUnloaded?.Invoke(old));
            s_active = new Scene(e.name, e.index, ++s_handles);
            Time.s_levelLoad = Time.s_time;
            Guard(() => activeSceneChanged?.Invoke(old, s_active));
            Guard(e.build);
            foreach (var mb in EngineLoop.s_behaviours.ToArray()) if (mb.isActiveAndEnabled) EngineLoop.CallByName(mb, "OnLevelWasLoaded", e.index);
            Guard(() => sceneLoaded?.Invoke(s_active, LoadSceneMode.Single));
        }
        public static void LoadSceneNow(int buildIndex) { var e = Find(buildIndex); if (e == null) Request(null, "#" + buildIndex); else LoadSceneNow(e.name); }

        static void Guard(Action a) { try { a?.Invoke(); } catch (Exception ex) { Debug.LogException(ex); } }
        internal static void ResetActive() { s_active = default; }
    }
}

namespace UnityEngine.U2D
{
    /// <summary>Hands out a blank sprite named as asked (the same one for the same name).</summary>
    public class SpriteAtlas : Object
    {
        readonly Dictionary<string, Sprite> m_sprites = new Dictionary<string, Sprite>();
        public SpriteAtlas() { }
        public SpriteAtlas(string name) { m_name = name ?? ""; }
        public int spriteCount => m_sprites.Count;
        public bool isVariant => false;
        public string tag => m_name;
        public Sprite GetSprite(string name)
        {
            if (name == null) return null;
            // An unknown name gets a new blank sprite here, unlike Unity, which returns null.
            if (!m_sprites.TryGetValue(name, out var s) || !s) m_sprites[name] = s = Sprite.Blank(name);
            return s;
        }
        public int GetSprites(Sprite[] sprites) { int i = 0; foreach (var s in m_sprites.Values) { if (i >= sprites.Length) break; sprites[i++] = s; } return i; }
        public bool CanBindTo(Sprite sprite) => sprite != null && m_sprites.ContainsValue(sprite);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    /// <summary>Holds runtime listeners only; an Instantiate clone starts with none.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] internal readonly List<Delegate> m_listeners = new List<Delegate>();
        protected void Add(Delegate d) { if (d != null) m_listeners.Add(d); }
        protected void Remove(Delegate d) { int i = m_listeners.LastIndexOf(d); if (i >= 0) m_listeners.RemoveAt(i); }
        protected Delegate[] Snapshot() => m_listeners.ToArray();
        public void RemoveAllListeners() => m_listeners.Clear();
        /// <summary>
        /// Always 0 in this stub, unlike Unity, which counts listeners set up in the Inspector.
        /// </summary>
        public int GetPersistentEventCount() => 0;
        public int listenerCount => m_listeners.Count;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { foreach (UnityAction a in Snapshot()) a(); }
    }
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Snapshot()) a(arg0); }
    }
    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> a in Snapshot()) a(arg0, arg1); }
    }
}

namespace UnityEngine.Assertions { internal static class AssertionsPlaceholder { } }
namespace UnityEngine.Timeline { internal static class TimelinePlaceholder { } }
namespace UnityEngine.Networking { internal static class NetworkingPlaceholder { } }
namespace UnityEngine.Rendering { internal static class RenderingPlaceholder { } }
