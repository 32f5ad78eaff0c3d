// Stand-in for the Unity engine (UnityEngine core): GameObject, Component, Behaviour and component lookup.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true, m_dontDestroy, m_isAsset, m_destroying;
        internal string m_tag = "Untagged";
        internal int m_layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            m_name = name ?? "";
            m_isAsset = EngineLoop.s_assetScope > 0;
            m_transform = new Transform { m_gameObject = this };
            m_components.Add(m_transform);
            EngineLoop.s_objects.Add(this);
            if (components != null) foreach (var t in components) AddComponent(t);
        }

        public Transform transform => m_transform;
        public GameObject gameObject => this;
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy
        {
            get
            {
                if (m_destroyed || m_isAsset) return false;
                for (var t = m_transform; t != null; t = t.m_parent) if (!t.m_gameObject.m_activeSelf) return false;
                return true;
            }
        }
        [Obsolete] public bool active { get => activeInHierarchy; set => SetActive(value); }
        /// <summary>
        /// This stub accepts any string, and null turns into "Untagged", while Unity throws a
        /// UnityException when the tag is not defined in the tag manager.
        /// </summary>
        public string tag { get => m_tag; set => m_tag = value ?? "Untagged"; }
        public int layer { get => m_layer; set => m_layer = value; }
        /// <summary>
        /// This stub does a plain string comparison, so an undefined tag just gives false, unlike
        /// Unity, which reports an error for a tag that is not defined.
        /// </summary>
        public bool CompareTag(string tag) => m_tag == tag;
        /// <summary>
        /// This stub always returns the active scene, unlike Unity, which returns the scene the
        /// object actually belongs to.
        /// </summary>
        public SceneManagement.Scene scene => SceneManagement.SceneManager.GetActiveScene();

        public void SetActive(bool value)
        {
            if (m_destroyed || m_activeSelf == value) return;
            m_activeSelf = value;
            EngineLoop.UpdateTree(this);
        }

        internal void CollectTree(List<GameObject> into)
        {
            into.Add(this);
            foreach (var c in m_transform.m_children.ToArray()) c.m_gameObject.CollectTree(into);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType) => AddComponentInternal(componentType, true);

        internal Component AddComponentInternal(Type type, bool activate)
        {
            if (m_destroyed) return null;
            if (type == typeof(Transform)) return m_transform;
            if (activate)
                foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                    foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                        if (req != null && GetComponent(req) == null) AddComponentInternal(req, true);
            if (type == typeof(RectTransform))
            {
                if (m_transform is RectTransform) return m_transform;
                var rt = new RectTransform { m_gameObject = this };
                m_transform.ReplaceWith(rt);
                m_components[0] = rt;
                m_transform = rt;
                return rt;
            }
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type)) { Debug.LogError($"AddComponent: cannot add {type}"); return null; }
            Component c;
            EngineLoop.s_pendingOwner = this;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
            finally { EngineLoop.s_pendingOwner = null; }
            c.m_gameObject = this;
            m_components.Add(c);
            if (c is MonoBehaviour mb) EngineLoop.s_behaviours.Add(mb);
            if (activate) EngineLoop.Activate(c);
            return c;
        }

        public T GetComponent<T>() { foreach (var c in m_components) if (c is T t && !c.m_destroyed) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in m_components) if (type.IsInstanceOfType(c) && !c.m_destroyed) return c; return null; }
        public Component GetComponent(string type) { foreach (var c in m_components) if (c.GetType().Name == type && !c.m_destroyed) return c; return null; }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() { var l = new List<T>(); foreach (var c in m_components) if (c is T t && !c.m_destroyed) l.Add(t); return l.ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public Component[] GetComponents(Type type) { var l = new List<Component>(); foreach (var c in m_components) if (type.IsInstanceOfType(c) && !c.m_destroyed) l.Add(c); return l.ToArray(); }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) { var a = Collect<T>(includeInactive, true); return a.Count > 0 ? a[0] : default; }
        public Component GetComponentInChildren(Type type, bool includeInactive = false) { var a = CollectType(type, includeInactive, true); return a.Count > 0 ? a[0] : null; }
        public T[] GetComponentsInChildren<T>() => Collect<T>(false, false).ToArray();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Collect<T>(includeInactive, false).ToArray();
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(Collect<T>(includeInactive, false)); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => CollectType(type, includeInactive, false).ToArray();
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = m_transform; t != null; t = t.m_parent)
                if (includeInactive || t.m_gameObject.activeInHierarchy) { var c = t.m_gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            for (var t = m_transform; t != null; t = t.m_parent)
                if (includeInactive || t.m_gameObject.activeInHierarchy) l.AddRange(t.m_gameObject.GetComponents<T>());
            return l.ToArray();
        }

        List<T> Collect<T>(bool includeInactive, bool first)
        {
            var res = new List<T>();
            Walk(this, includeInactive, c => { if (c is T t) { res.Add(t); return first; } return false; });
            return res;
        }
        List<Component> CollectType(Type type, bool includeInactive, bool first)
        {
            var res = new List<Component>();
            Walk(this, includeInactive, c => { if (type.IsInstanceOfType(c)) { res.Add(c); return first; } return false; });
            return res;
        }
        // depth-first, self first; stops when visit returns true
        static bool Walk(GameObject go, bool includeInactive, Func<Component, bool> visit)
        {
            if (!includeInactive && !go.activeInHierarchy) return false;
            foreach (var c in go.m_components) if (!c.m_destroyed && visit(c)) return true;
            foreach (var ch in go.m_transform.m_children) if (!ch.m_destroyed && Walk(ch.m_gameObject, includeInactive, visit)) return true;
            return false;
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool found = false;
            foreach (var c in m_components.ToArray())
                if (c is MonoBehaviour mb && EngineLoop.CallByName(mb, methodName, value)) found = true;
            if (!found && options == SendMessageOptions.RequireReceiver) Debug.LogError($"SendMessage {methodName} has no receiver!");
        }

        // ---- static lookup (active objects only) ----
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            bool rooted = name.StartsWith("/");
            var parts = name.Trim('/').Split('/');
            foreach (var go in EngineLoop.s_objects)
            {
                if (go.m_destroyed || !go.activeInHierarchy || go.m_name != parts[parts.Length - 1]) continue;
                var t = go.m_transform; bool ok = true;
                for (int i = parts.Length - 2; i >= 0 && ok; i--) { t = t.m_parent; ok = t != null && t.m_gameObject.m_name == parts[i]; }
                if (ok && (!rooted || t.m_parent == null)) return go;
            }
            return null;
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject FindGameObjectWithTag(string tag) { var a = FindGameObjectsWithTag(tag); return a.Length > 0 ? a[0] : null; }
        /// <summary>
        /// This stub matches on the raw string, so a tag that is not defined gives an empty array,
        /// unlike Unity, which throws a UnityException for it.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var l = new List<GameObject>();
            foreach (var go in EngineLoop.s_objects) if (!go.m_destroyed && go.m_tag == tag && go.activeInHierarchy) l.Add(go);
            return l.ToArray();
        }
        /// <summary>
        /// This stub only creates an empty GameObject named after the primitive type, with no mesh,
        /// renderer or collider, while Unity adds a MeshFilter, a MeshRenderer and a matching
        /// collider.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type) => new GameObject(type.ToString());
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Component : Object
    {
        internal GameObject m_gameObject;
        protected Component() { m_gameObject = EngineLoop.s_pendingOwner; }

        internal override string GetName() => m_gameObject != null ? m_gameObject.m_name : m_name;
        internal override void SetName(string value) { if (m_gameObject != null) m_gameObject.m_name = value ?? ""; else m_name = value ?? ""; }
        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject?.m_transform;
        public string tag { get => m_gameObject.tag; set => m_gameObject.tag = value; }
        public bool CompareTag(string tag) => m_gameObject.CompareTag(tag);

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_gameObject.GetComponent(type);
        public Component GetComponent(string type) => m_gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => m_gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => m_gameObject.GetComponents(results);
        public Component[] GetComponents(Type type) => m_gameObject.GetComponents(type);
        public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => m_gameObject.GetComponentInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => m_gameObject.GetComponentsInChildren(includeInactive, results);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => m_gameObject.GetComponentsInChildren(type, includeInactive);
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => m_gameObject.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => m_gameObject.GetComponentsInParent<T>(includeInactive);
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => m_gameObject.SendMessage(methodName, value, options);
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true, m_onEnableCalled;
        public bool enabled
        {
            get => m_enabled;
            set { if (m_enabled == value) return; m_enabled = value; if (EngineLoop.s_suppressActivation == 0) EngineLoop.Refresh(this); }
        }
        public bool isActiveAndEnabled => m_onEnableCalled && !m_destroyed;
    }
}
