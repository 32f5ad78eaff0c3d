// Stand-in for the Unity engine (UnityEngine core): Object with Unity's null semantics, Instantiate (cloning), Destroy, Find.
#pragma warning disable SYSLIB0050 // Unity's own serialization rules read [Serializable]/[NonSerialized]
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId;
        internal string m_name = "";
        /// <summary>
        /// Each new object takes the next positive ID. Unity gives objects created at runtime
        /// negative IDs, so the sign of an ID carries no meaning here.
        /// </summary>
        internal int m_id = ++s_nextId;
        internal bool m_destroyed;

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => m_name;
        internal virtual void SetName(string value) => m_name = value ?? "";
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => m_id;
        public override string ToString() => IsAlive(this) ? $"{name} ({GetType().FullName})" : "null";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);
        public override int GetHashCode() => m_id;

        static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o.m_destroyed;
        public static implicit operator bool(Object o) => IsAlive(o);
        public static bool operator ==(Object a, Object b)
        {
            bool an = !IsAlive(a), bn = !IsAlive(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        // ---- Destroy ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj)) return;
            EngineLoop.ScheduleDestroy(obj, Time.time + Math.Max(0f, t));
        }
        public static void DestroyImmediate(Object obj) => DestroyNow(obj, true);
        /// <summary>
        /// The allowDestroyingAssets flag is ignored and the object is destroyed either way. Unity
        /// refuses to destroy an asset unless this flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => DestroyNow(obj, true);
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (!IsAlive(go)) return;
            if (go.transform.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            go.m_dontDestroy = true;
        }

        internal static void DestroyNow(Object obj, bool callbacks)
        {
            if (!IsAlive(obj)) return;
            if (obj is GameObject go) DestroyTree(go, callbacks);
            else if (obj is Transform) Debug.LogError("Destroying the transform component is not allowed.");
            else if (obj is Component c)
            {
                if (callbacks) { DisableComponent(c); if (c is MonoBehaviour mb && mb.m_awoken) EngineLoop.Call(mb, "OnDestroy"); }
                if (c.m_gameObject != null) c.m_gameObject.m_components.Remove(c);
                c.m_destroyed = true;
            }
            else obj.m_destroyed = true;
        }

        static void DisableComponent(Component c)
        {
            if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); mb.CancelInvoke(); }
            if (c is Behaviour b && b.m_onEnableCalled)
            {
                b.m_onEnableCalled = false;
                if (b is MonoBehaviour m) EngineLoop.Call(m, "OnDisable");
            }
        }

        static void DestroyTree(GameObject root, bool callbacks)
        {
            var all = new List<GameObject>();
            root.CollectTree(all);
            foreach (var go in all) go.m_destroying = true;
            if (callbacks)
            {
                foreach (var go in all) foreach (var c in go.m_components.ToArray()) DisableComponent(c);
                foreach (var go in all)
                    foreach (var c in go.m_components.ToArray())
                        if (c is MonoBehaviour mb && mb.m_awoken && !mb.m_destroyed) EngineLoop.Call(mb, "OnDestroy");
            }
            else foreach (var go in all) foreach (var c in go.m_components) if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); mb.CancelInvoke(); }
            var p = root.m_transform.m_parent;
            if (p != null) p.m_children.Remove(root.m_transform);
            root.m_transform.m_parent = null;
            foreach (var go in all)
            {
                foreach (var c in go.m_components) c.m_destroyed = true;
                go.m_destroyed = true;
            }
        }

        // ---- Find ----
        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var l = FindAll(typeof(T), includeInactive, false);
            var a = new T[l.Count];
            for (int i = 0; i < a.Length; i++) a[i] = (T)l[i];
            return a;
        }
        public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);
        public static Object FindObjectOfType(Type type, bool includeInactive) { var l = FindAll(type, includeInactive, true); return l.Count > 0 ? l[0] : null; }
        public static Object[] FindObjectsOfType(Type type) => FindObjectsOfType(type, false);
        public static Object[] FindObjectsOfType(Type type, bool includeInactive) => FindAll(type, includeInactive, false).ToArray();

        static List<Object> FindAll(Type type, bool includeInactive, bool first)
        {
            var res = new List<Object>();
            foreach (var go in EngineLoop.s_objects)
            {
                if (go.m_destroyed || go.m_isAsset || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) { res.Add(go); if (first) return res; }
                foreach (var c in go.m_components)
                    if (!c.m_destroyed && type.IsInstanceOfType(c)) { res.Add(c); if (first) return res; }
            }
            foreach (var so in EngineLoop.s_scriptables)
                if (!so.m_destroyed && type.IsInstanceOfType(so)) { res.Add(so); if (first) return res; }
            return res;
        }

        // ---- Instantiate ----
        public static Object Instantiate(Object original) => Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Clone(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, false, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Clone(original, parent, false, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, false, position, rotation);

        static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                Object copy;
                if (original is ScriptableObject)
                {
                    copy = ScriptableObject.CreateInstance(original.GetType());
                    CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
                }
                else { copy = (Object)original.MemberwiseClone(); copy.ResetIdentity(); }
                copy.m_name = original.m_name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone;
            EngineLoop.s_suppressActivation++;
            try
            {
                clone = CloneTree(src, map);
                foreach (var kv in new List<KeyValuePair<object, object>>(map))
                {
                    if (kv.Key is Transform t) ((Transform)kv.Value).CopyLocal(t);
                    else if (kv.Key is Component c && kv.Value != null)
                    {
                        if (c is Behaviour b) ((Behaviour)kv.Value).m_enabled = b.m_enabled;
                        CopyFields(c, kv.Value, map);
                    }
                }
                clone.m_name = src.m_name + "(Clone)";
                var ct = clone.m_transform;
                if (parent != null) ct.SetParent(parent, worldStays);
                else if (src.m_transform.m_parent != null) { ct.position = src.transform.position; ct.rotation = src.transform.rotation; }
                if (pos.HasValue) ct.position = pos.Value;
                if (rot.HasValue) ct.rotation = rot.Value;
            }
            finally { EngineLoop.s_suppressActivation--; }
            EngineLoop.UpdateTree(clone);
            return original is Component ? (Object)map[original] : clone;
        }

        internal void ResetIdentity() { m_id = ++s_nextId; m_destroyed = false; }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.m_name) { m_tag = src.m_tag, m_layer = src.m_layer, m_activeSelf = src.m_activeSelf };
            if (src.m_transform is RectTransform) go.AddComponentInternal(typeof(RectTransform), false);
            map[src] = go; map[src.m_transform] = go.m_transform;
            foreach (var c in src.m_components)
                if (!(c is Transform) && !c.m_destroyed && go.AddComponentInternal(c.GetType(), false) is Component n) map[c] = n;
            foreach (var child in src.m_transform.m_children.ToArray())
            {
                if (child.m_destroyed) continue;
                var cc = CloneTree(child.gameObject, map);
                cc.m_transform.m_parent = go.m_transform;
                go.m_transform.m_children.Add(cc.m_transform);
            }
            return go;
        }

        static readonly object Keep = new object();
        static readonly Type[] s_coreBases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform), typeof(GameObject), typeof(ScriptableObject) };
        static readonly Dictionary<Type, List<FieldInfo>> s_fieldCache = new Dictionary<Type, List<FieldInfo>>();

        static List<FieldInfo> SerializedFields(Type type)
        {
            lock (s_fieldCache)
            {
                if (s_fieldCache.TryGetValue(type, out var list)) return list;
                list = new List<FieldInfo>();
                for (var t = type; t != null && Array.IndexOf(s_coreBases, t) < 0; t = t.BaseType)
                {
                    bool stub = t.Assembly == typeof(Object).Assembly;
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0 || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                        if (!stub && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                        list.Add(f);
                    }
                }
                s_fieldCache[type] = list;
                return list;
            }
        }

        internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in SerializedFields(src.GetType()))
            {
                var v = CloneValue(f.GetValue(src), map);
                if (!ReferenceEquals(v, Keep)) f.SetValue(dst, v);
            }
        }

        static bool IsSerializableClass(Type t) => (t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsAbstract && !(t.Namespace ?? "").StartsWith("System");

        static object CloneValue(object v, Dictionary<object, object> map)
        {
            // A null field stays null on the clone. Unity's serializer instead fills a null field
            // of a plain serializable class type with a new instance.
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return v;
            if (t.IsArray)
            {
                var a = (Array)v;
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { var e = CloneValue(a.GetValue(i), map); if (!ReferenceEquals(e, Keep)) r.SetValue(e, i); }
                return r;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var r = (IList)Activator.CreateInstance(t);
                foreach (var x in (IList)v) { var e = CloneValue(x, map); r.Add(ReferenceEquals(e, Keep) ? null : e); }
                return r;
            }
            // An event field on the clone gets a new, empty event of the same type, so listeners
            // set up in the Inspector are not carried over. Unity copies an event's persistent
            // listeners along with the other serialized data.
            if (v is Events.UnityEventBase) return Activator.CreateInstance(t, true);
            if (IsSerializableClass(t))
            {
                // A source instance reached twice maps to the same copy, so shared references and
                // cycles survive cloning. Unity serializes such plain classes by value unless the
                // field uses SerializeReference, so each field on a Unity clone gets its own copy.
                if (map.TryGetValue(v, out var done)) return done;
                object n;
                try { n = Activator.CreateInstance(t, true); }
                catch (MissingMethodException) { n = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
                map[v] = n;
                CopyFields(v, n, map);
                return n;
            }
            return Keep;
        }
    }

    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
}
