// Stand-in for the Unity engine (UnityEngine core): 2D colliders and Physics2D.Raycast/OverlapPoint over them (no simulation).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        public bool isTrigger { get; set; }
        internal Vector2 WorldCenter => (Vector2)transform.position + (Vector2)(transform.rotation * (Vector3)Vector2.Scale(offset, transform.lossyScale));
        internal abstract bool Contains(Vector2 p);
        // distance along a unit ray to the shape, or -1
        internal abstract float Cast(Vector2 origin, Vector2 dir);
        public bool OverlapPoint(Vector2 point) => Contains(point);
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        float WorldRadius { get { var s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); } }
        internal override bool Contains(Vector2 p) => (p - WorldCenter).sqrMagnitude <= WorldRadius * WorldRadius;
        internal override float Cast(Vector2 o, Vector2 d)
        {
            if (Contains(o)) return 0f;
            Vector2 m = o - WorldCenter; float r = WorldRadius;
            float b = Vector2.Dot(m, d), c = m.sqrMagnitude - r * r, disc = b * b - c;
            if (c > 0f && b > 0f || disc < 0f) return -1f;
            return Math.Max(0f, -b - (float)Math.Sqrt(disc));
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        Vector2 Half { get { var s = transform.lossyScale; return new Vector2(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y)) / 2f; } }
        internal override bool Contains(Vector2 p) { var d = p - WorldCenter; var h = Half; return Math.Abs(d.x) <= h.x && Math.Abs(d.y) <= h.y; }
        internal override float Cast(Vector2 o, Vector2 d)
        {
            Vector2 c = WorldCenter, h = Half; float tmin = 0f, tmax = float.MaxValue;
            for (int i = 0; i < 2; i++)
            {
                float oi = o[i] - c[i], di = d[i];
                if (Math.Abs(di) < 1e-9f) { if (Math.Abs(oi) > h[i]) return -1f; continue; }
                float t1 = (-h[i] - oi) / di, t2 = (h[i] - oi) / di;
                if (t1 > t2) (t1, t2) = (t2, t1);
                tmin = Math.Max(tmin, t1); tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return -1f;
            }
            return tmin;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }
        public float fraction { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;
        public static bool queriesHitTriggers { get; set; } = true;

        static IEnumerable<Collider2D> Colliders()
        {
            foreach (var go in EngineLoop.s_objects)
                if (!go.m_destroyed && go.activeInHierarchy)
                    foreach (var c in go.m_components)
                        if (c is Collider2D col && col.isActiveAndEnabled && (queriesHitTriggers || !col.isTrigger)) yield return col;
        }

        // nearest first; equal distance: smallest z (nearest the camera), then the latest created
        static List<RaycastHit2D> Cast(Vector2 origin, Vector2 direction, float distance)
        {
            var hits = new List<(RaycastHit2D hit, float z, int order)>();
            bool point = direction.sqrMagnitude < 1e-12f;
            var d = point ? Vector2.zero : direction.normalized;
            int order = 0;
            foreach (var c in Colliders())
            {
                order++;
                float t = point ? (c.Contains(origin) ? 0f : -1f) : c.Cast(origin, d);
                if (t < 0f || t > distance) continue;
                var p = origin + d * t;
                hits.Add((new RaycastHit2D { collider = c, point = p, distance = t, fraction = float.IsInfinity(distance) ? 0f : t / Math.Max(distance, 1e-6f) }, c.transform.position.z, order));
            }
            hits.Sort((a, b) => a.hit.distance != b.hit.distance ? a.hit.distance.CompareTo(b.hit.distance) : a.z != b.z ? a.z.CompareTo(b.z) : b.order.CompareTo(a.order));
            return hits.ConvertAll(h => h.hit);
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) => Raycast(origin, direction, float.PositiveInfinity);
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) { var l = Cast(origin, direction, distance); return l.Count > 0 ? l[0] : default; }
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) => Raycast(origin, direction, distance);
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity) => Cast(origin, direction, distance).ToArray();
        public static Collider2D OverlapPoint(Vector2 point) { var l = Cast(point, Vector2.zero, 0f); return l.Count > 0 ? l[0].collider : null; }
        public static Collider2D[] OverlapPointAll(Vector2 point) => Cast(point, Vector2.zero, 0f).ConvertAll(h => h.collider).ToArray();
    }
}
