// Stand-in for PoolManager (PathologicalGames): named SpawnPools that reuse despawned instances of registered prefabs.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    public static class PoolManager
    {
        public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
    }

    // The live SpawnPools, looked up by their poolName.
    public class SpawnPoolsDict
    {
        readonly List<SpawnPool> pools = new List<SpawnPool>();

        List<SpawnPool> Live() { pools.RemoveAll(p => p == null); return pools; }

        public int Count => Live().Count;
        public ICollection<string> Keys { get { var k = new List<string>(); foreach (var p in Live()) k.Add(p.poolName); return k; } }

        public SpawnPool this[string key]
        {
            get
            {
                if (TryGetValue(key, out var pool)) return pool;
                throw new KeyNotFoundException($"A Pool with the name '{key}' not found. Pools: {string.Join(", ", Keys)}");
            }
        }

        public bool ContainsKey(string poolName) => TryGetValue(poolName, out _);

        public bool TryGetValue(string poolName, out SpawnPool spawnPool)
        {
            foreach (var p in Live()) if (p.poolName == poolName) { spawnPool = p; return true; }
            spawnPool = null;
            return false;
        }

        // Makes a new GameObject "<poolName>Pool" holding a SpawnPool.
        public SpawnPool Create(string poolName) => Create(poolName, new GameObject(poolName + "Pool"));

        public SpawnPool Create(string poolName, GameObject owner)
        {
            if (TryGetValue(poolName, out var existing)) { Debug.LogError($"A pool with the name '{poolName}' already exists"); return existing; }
            var pool = owner.AddComponent<SpawnPool>();
            pool.poolName = poolName;
            Add(pool);
            return pool;
        }

        internal void Add(SpawnPool pool) { if (!pools.Contains(pool)) pools.Add(pool); }
        internal void Remove(SpawnPool pool) => pools.Remove(pool);
    }

    /// <summary>
    /// This stub keeps only the prefab and preloadAmount. The library's PrefabPool also limits how
    /// many instances may exist and culls despawned ones, and none of that happens here.
    /// </summary>
    [Serializable]
    public class PrefabPool
    {
        public Transform prefab;
        public int preloadAmount = 1;
        [NonSerialized] public SpawnPool spawnPool;
        [NonSerialized] internal readonly List<Transform> _spawned = new List<Transform>();
        [NonSerialized] internal readonly List<Transform> _despawned = new List<Transform>();

        public PrefabPool() { }
        public PrefabPool(Transform prefab) { this.prefab = prefab; }

        public string prefabName => prefab != null ? prefab.name : "";
        public List<Transform> spawned { get { Prune(); return new List<Transform>(_spawned); } }
        public List<Transform> despawned { get { Prune(); return new List<Transform>(_despawned); } }
        public int totalCount { get { Prune(); return _spawned.Count + _despawned.Count; } }

        internal void Prune() { _spawned.RemoveAll(t => t == null); _despawned.RemoveAll(t => t == null); }

        // Instantiates a new instance under the pool's group, named like "Name(Clone)001".
        internal Transform SpawnNew()
        {
            int n = totalCount + 1;
            var inst = UnityEngine.Object.Instantiate(prefab, spawnPool.group);
            inst.name += n.ToString("000");
            return inst;
        }
    }

    public sealed class SpawnPool : MonoBehaviour
    {
        public string poolName = "";
        public bool dontReparent;
        public List<PrefabPool> _perPrefabPoolOptions = new List<PrefabPool>();
        [NonSerialized] readonly List<PrefabPool> prefabPools = new List<PrefabPool>();

        public Transform group => transform;

        // prefab name -> prefab, for every PrefabPool of this pool
        public Dictionary<string, Transform> prefabs
        {
            get { Options(); var d = new Dictionary<string, Transform>(); foreach (var pp in prefabPools) d[pp.prefabName] = pp.prefab; return d; }
        }

        void Awake()
        {
            if (string.IsNullOrEmpty(poolName)) poolName = name.Replace("Pool", "").Replace("(Clone)", "");
            PoolManager.Pools.Add(this);
            Options();
        }

        void OnDestroy() => PoolManager.Pools.Remove(this);

        // PrefabPools listed in _perPrefabPoolOptions are created on first use.
        void Options() { foreach (var pp in _perPrefabPoolOptions) if (pp != null && pp.spawnPool == null && pp.prefab != null) CreatePrefabPool(pp); }

        public void CreatePrefabPool(PrefabPool prefabPool)
        {
            if (prefabPool == null || prefabPool.prefab == null) { Debug.LogError($"SpawnPool {poolName}: a PrefabPool needs a prefab"); return; }
            if (GetPrefabPool(prefabPool.prefab) != null) { Debug.LogWarning($"SpawnPool {poolName}: prefab '{prefabPool.prefabName}' already has a PrefabPool"); return; }
            prefabPool.spawnPool = this;
            // Preloading makes every instance at once here, whereas the library can spread
            // preloading over several frames.
            prefabPools.Add(prefabPool);
            while (prefabPool.totalCount < prefabPool.preloadAmount) Park(prefabPool, prefabPool.SpawnNew(), null);
        }

        public PrefabPool GetPrefabPool(Transform prefab)
        {
            foreach (var pp in prefabPools) if (pp.prefab == prefab) return pp;
            return null;
        }

        PrefabPool ByName(string prefabName)
        {
            Options();
            foreach (var pp in prefabPools) if (pp.prefab != null && pp.prefabName == prefabName) return pp;
            throw new KeyNotFoundException($"SpawnPool {poolName}: no prefab named '{prefabName}'");
        }

        public Transform Spawn(string prefabName) => SpawnCore(ByName(prefabName).prefab, null, null, null);
        public Transform Spawn(string prefabName, Transform parent) => SpawnCore(ByName(prefabName).prefab, null, null, parent);
        public Transform Spawn(string prefabName, Vector3 pos, Quaternion rot) => SpawnCore(ByName(prefabName).prefab, pos, rot, null);
        public Transform Spawn(string prefabName, Vector3 pos, Quaternion rot, Transform parent) => SpawnCore(ByName(prefabName).prefab, pos, rot, parent);
        public Transform Spawn(Transform prefab) => SpawnCore(prefab, null, null, null);
        public Transform Spawn(Transform prefab, Transform parent) => SpawnCore(prefab, null, null, parent);
        public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot) => SpawnCore(prefab, pos, rot, null);
        public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot, Transform parent) => SpawnCore(prefab, pos, rot, parent);

        // Reuses a despawned instance of the prefab or instantiates a new one (an unknown prefab gets its own PrefabPool);
        // parents it under parent (else the group), places it if asked, and activates it.
        Transform SpawnCore(Transform prefab, Vector3? pos, Quaternion? rot, Transform parent)
        {
            if (prefab == null) throw new ArgumentNullException(nameof(prefab));
            Options();
            var pp = GetPrefabPool(prefab);
            if (pp == null) { pp = new PrefabPool(prefab) { preloadAmount = 0 }; CreatePrefabPool(pp); }
            pp.Prune();
            Transform inst;
            if (pp._despawned.Count > 0)
            {
                inst = pp._despawned[0];
                pp._despawned.RemoveAt(0);
                pp._spawned.Add(inst);
            }
            else { inst = pp.SpawnNew(); pp._spawned.Add(inst); }
            if (parent != null) inst.SetParent(parent, false);
            else if (!dontReparent && inst.parent != group) inst.SetParent(group, false);
            if (pos.HasValue) inst.position = pos.Value;
            if (rot.HasValue) inst.rotation = rot.Value;
            // No OnSpawned message is sent to the instance here, unlike the library, which
            // broadcasts OnSpawned to each instance it spawns.
            inst.gameObject.SetActive(true);
            return inst;
        }

        public bool IsSpawned(Transform instance)
        {
            if (instance == null) return false;
            foreach (var pp in prefabPools) if (pp._spawned.Contains(instance)) return true;
            return false;
        }

        // Deactivates the instance and puts it back in its pool, under parent (else the group).
        public void Despawn(Transform instance) => Despawn(instance, (Transform)null);

        public void Despawn(Transform instance, Transform parent)
        {
            if (instance == null) return;
            foreach (var pp in prefabPools)
                if (pp._spawned.Remove(instance)) { Park(pp, instance, parent); return; }
            Debug.LogError($"SpawnPool {poolName}: {instance.name} has not been spawned by this pool");
        }

        public void Despawn(Transform instance, float seconds) => Despawn(instance, seconds, null);

        public void Despawn(Transform instance, float seconds, Transform parent)
        {
            if (instance == null) return;
            if (seconds <= 0) { Despawn(instance, parent); return; }
            StartCoroutine(DespawnLater(instance, seconds, parent));
        }

        IEnumerator DespawnLater(Transform instance, float seconds, Transform parent)
        {
            var go = instance.gameObject;
            yield return new WaitForSeconds(seconds);
            // skipped if it was despawned (or destroyed) meanwhile
            if (instance != null && go.activeSelf && IsSpawned(instance)) Despawn(instance, parent);
        }

        public void DespawnAll()
        {
            foreach (var pp in prefabPools) foreach (var inst in pp.spawned) Despawn(inst);
        }

        void Park(PrefabPool pp, Transform inst, Transform parent)
        {
            // No OnDespawned message is sent here either, which the library broadcasts to each
            // instance it despawns.
            inst.gameObject.SetActive(false);
            if (parent != null) inst.SetParent(parent, false);
            else if (!dontReparent) inst.SetParent(group, false);
            pp._despawned.Add(inst);
        }
    }
}
