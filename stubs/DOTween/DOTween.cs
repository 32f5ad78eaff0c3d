// Stand-in for DOTween (DG.Tweening): tweens and sequences interpolated on the engine's frame loop in virtual time.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce,
        Flash, InFlash, OutFlash, InOutFlash, INTERNAL_Zero, INTERNAL_Custom
    }
    public enum LoopType { Restart, Yoyo, Incremental }
    public enum PathType { Linear, CatmullRom, CubicBezier }
    public enum PathMode { Ignore, Full3D, TopDown2D, Sidescroller2D }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
    public enum UpdateType { Normal, Late, Fixed, Manual }

    public abstract class Tween
    {
        public TweenCallback onComplete, onStart, onUpdate, onKill;
        public float timeScale = 1f;
        public object target, id;
        internal float delay, elapsed, seqPos;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = DOTween.defaultEaseType;
        internal bool autoKill = DOTween.defaultAutoKill, active = true, playing = true, started, completed, unscaled;
        internal Sequence parent;

        internal abstract float Duration { get; }
        internal float FullDuration => loops < 0 ? float.PositiveInfinity : delay + Duration * loops;
        internal virtual void Startup() { }
        internal abstract void Apply(int loop, float pos);
        internal virtual bool TargetDead() => target is UnityEngine.Object o && o == null;
        internal virtual void ResetLoop() => completed = false;

        // Shows the state at time t (from this tween's start, delay included); fires OnStart, OnUpdate and OnComplete.
        internal void Render(float t)
        {
            if (completed || t < delay) return;
            if (!started) { started = true; Startup(); onStart?.Invoke(); }
            float d = Duration, local = t - delay;
            bool done = loops >= 0 && local >= d * loops - 1e-5f;
            int loop; float pos;
            if (done) { loop = Math.Max(loops - 1, 0); pos = d; }
            else if (d <= 0) { loop = 0; pos = 0; }
            else { loop = (int)(local / d); pos = local - loop * d; }
            Apply(loop, pos);
            onUpdate?.Invoke();
            if (done) { completed = true; onComplete?.Invoke(); }
        }

        internal void DoKill()
        {
            if (!active) return;
            active = false; playing = false;
            onKill?.Invoke();
        }
    }

    public class Tweener : Tween
    {
        internal float duration;
        internal Action startup;
        internal Action<float> apply;
        internal override float Duration => duration;
        internal override void Startup() => startup?.Invoke();
        internal override void Apply(int loop, float pos)
        {
            float e = duration > 0 ? Math.Min(pos / duration, 1f) : 1f;
            if (loopType == LoopType.Yoyo && (loop & 1) == 1) e = 1f - e;
            float p = Easing.Evaluate(ease, e);
            if (loopType == LoopType.Incremental) p += loop;
            if (!TargetDead()) apply?.Invoke(p);
        }
    }

    public sealed class Sequence : Tween
    {
        internal readonly List<Tween> items = new List<Tween>();
        internal float tail;
        int curLoop;
        internal Sequence() { ease = Ease.Linear; }

        internal override float Duration
        {
            get { float d = tail; foreach (var t in items) d = Math.Max(d, t.seqPos + t.FullDuration); return d; }
        }

        internal void Add(float at, Tween t)
        {
            if (t == null || t.parent != null || !t.active || t == this) return;
            t.parent = this; t.seqPos = Math.Max(0, at);
            if (t.loops < 0) t.loops = 1;
            items.Add(t);
        }

        internal override void ResetLoop() { completed = false; curLoop = 0; foreach (var t in items) t.ResetLoop(); }

        internal override void Apply(int loop, float pos)
        {
            if (loop != curLoop) { curLoop = loop; foreach (var t in items) t.ResetLoop(); }
            foreach (var t in items.ToArray())
            {
                float lt = pos - t.seqPos;
                if (lt >= 0 && t.active) t.Render(lt);
            }
        }

        internal override bool TargetDead()
        {
            if (base.TargetDead()) return true;
            foreach (var t in items) if (t.active && t.TargetDead()) return true;
            return false;
        }
    }

    // Marks one engine run: EngineLoop.Reset destroys it (and clears OnUpdate), so a dead marker means "hook again".
    sealed class TweenLoopMarker : ScriptableObject { }

    // The running top-level tweens, stepped from EngineLoop.OnUpdate; after EngineLoop.Reset it hooks itself again
    // and drops the old tweens.
    static class TweenRunner
    {
        static readonly List<Tween> active = new List<Tween>();
        static TweenLoopMarker marker;

        internal static void Add(Tween t)
        {
            if (marker == null)
            {
                active.Clear();
                marker = ScriptableObject.CreateInstance<TweenLoopMarker>();
                marker.hideFlags = HideFlags.HideAndDontSave;
                EngineLoop.OnUpdate -= Tick; EngineLoop.OnUpdate += Tick;
            }
            active.Add(t);
        }

        internal static List<Tween> Running() { active.RemoveAll(t => !t.active || t.parent != null); return new List<Tween>(active); }

        static void Tick()
        {
            foreach (var t in active.ToArray())
            {
                if (!t.active || t.parent != null) continue;
                try
                {
                    // a tween whose target was destroyed is killed quietly
                    if (t.TargetDead()) { t.active = t.playing = false; continue; }
                    if (!t.playing || t.completed) continue;
                    t.elapsed += (t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime) * t.timeScale;
                    t.Render(t.elapsed);
                    if (t.completed && t.autoKill) t.DoKill();
                }
                catch (Exception e) { t.active = t.playing = false; Debug.LogException(e); }
            }
            active.RemoveAll(t => !t.active || t.parent != null);
        }
    }

    static class Easing
    {
        internal static float Evaluate(Ease ease, float t)
        {
            if (ease == Ease.Unset) ease = DOTween.defaultEaseType;
            int k = (int)ease - 2;
            if (k < 0 || k >= 30) return t; // Linear; Flash eases approximated as linear
            int g = k / 3;
            switch (k % 3)
            {
                case 0: return In(g, t);
                case 1: return 1f - In(g, 1f - t);
                default: return t < 0.5f ? In(g, 2f * t) / 2f : 1f - In(g, 2f - 2f * t) / 2f;
            }
        }

        static float In(int g, float t)
        {
            switch (g)
            {
                case 0: return 1f - (float)Math.Cos(t * Math.PI / 2);
                case 1: return t * t;
                case 2: return t * t * t;
                case 3: return t * t * t * t;
                case 4: return t * t * t * t * t;
                case 5: return t <= 0 ? 0 : (float)Math.Pow(2, 10 * (t - 1));
                case 6: return 1f - (float)Math.Sqrt(Math.Max(0, 1 - t * t));
                case 7: return t <= 0 || t >= 1 ? t : -(float)(Math.Pow(2, 10 * (t - 1)) * Math.Sin((t - 1.075) * 2 * Math.PI / 0.3));
                case 8: return t * t * (2.70158f * t - 1.70158f);
                default: return 1f - BounceOut(1f - t);
            }
        }

        static float BounceOut(float t)
        {
            if (t < 1 / 2.75f) return 7.5625f * t * t;
            if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
            if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
            t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
        }
    }

    public static class DOTween
    {
        public static Ease defaultEaseType = Ease.OutQuad;
        public static bool defaultAutoKill = true;

        public static Sequence Sequence() { var s = new Sequence(); TweenRunner.Add(s); return s; }

        // Kills the running tweens whose target or id is targetOrId; with complete, they jump to their end first.
        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (var t in TweenRunner.Running())
                if (ReferenceEquals(t.target, targetOrId) || Equals(t.id, targetOrId)) { t.Kill(complete); n++; }
            return n;
        }

        public static int KillAll(bool complete = false)
        {
            var all = TweenRunner.Running();
            foreach (var t in all) t.Kill(complete);
            return all.Count;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T t, float delay) where T : Tween { if (!t.started) t.delay = Math.Max(0, delay); return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops == 0 ? 1 : loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loopType = loopType; return t.SetLoops(loops); }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
        /// <summary>
        /// The UpdateType is ignored, so every tween here steps in the same per-frame update;
        /// DOTween runs Late, Fixed and Manual tweens in LateUpdate, in FixedUpdate or only when
        /// updated by hand.
        /// </summary>
        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }

        public static Sequence Append(this Sequence s, Tween t) { s.Add(s.Duration, t); return s; }
        public static Sequence Join(this Sequence s, Tween t) { s.Add(s.items.Count > 0 ? s.items[s.items.Count - 1].seqPos : 0, t); return s; }
        public static Sequence Insert(this Sequence s, float atPosition, Tween t) { s.Add(atPosition, t); return s; }
        public static Sequence AppendInterval(this Sequence s, float interval) { s.tail = s.Duration + Math.Max(0, interval); return s; }
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) => s.InsertCallback(s.Duration, callback);
        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback)
        {
            s.Add(atPosition, new Tweener { onComplete = callback });
            return s;
        }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active) return;
            if (complete && !float.IsInfinity(t.FullDuration)) t.Render(t.FullDuration);
            t.DoKill();
        }

        public static void Complete(this Tween t)
        {
            if (t == null || !t.active || float.IsInfinity(t.FullDuration)) return;
            t.Render(t.FullDuration);
            if (t.autoKill && t.parent == null) t.DoKill();
        }

        public static T Pause<T>(this T t) where T : Tween { if (t != null) t.playing = false; return t; }
        public static T Play<T>(this T t) where T : Tween { if (t != null && t.active) t.playing = true; return t; }
        public static bool IsActive(this Tween t) => t != null && t.active;
        public static bool IsPlaying(this Tween t) => t != null && t.active && t.playing && !t.completed;
        public static bool IsComplete(this Tween t) => t != null && t.completed;
    }

    public static class ShortcutExtensions
    {
        /// <summary>
        /// A fixed seed makes every run shake the same way, while DOTween draws its shake angles
        /// from Unity's random generator.
        /// </summary>
        static readonly System.Random shakeRandom = new System.Random(1234);

        static Tweener Make(object target, float duration, Action startup, Action<float> apply)
        {
            var t = new Tweener { target = target, duration = Math.Max(0, duration), startup = startup, apply = apply };
            TweenRunner.Add(t);
            return t;
        }

        static Vector3 Lerp(Vector3 a, Vector3 b, float p) => a + (b - a) * p;
        static float Lerp(float a, float b, float p) => a + (b - a) * p;
        static float Snap(float v, bool snapping) => snapping ? (float)Math.Round(v) : v;
        static Vector3 Snap(Vector3 v, bool snapping) => snapping ? new Vector3(Snap(v.x, true), Snap(v.y, true), Snap(v.z, true)) : v;

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            var s = Vector3.zero;
            return Make(target, duration, () => s = target.position, p => target.position = Snap(Lerp(s, endValue, p), snapping));
        }
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            var s = Vector3.zero;
            return Make(target, duration, () => s = target.localPosition, p => target.localPosition = Snap(Lerp(s, endValue, p), snapping));
        }
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            float s = 0;
            return Make(target, duration, () => s = target.localPosition.x, p => { var v = target.localPosition; v.x = Snap(Lerp(s, endValue, p), snapping); target.localPosition = v; });
        }
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            float s = 0;
            return Make(target, duration, () => s = target.localPosition.y, p => { var v = target.localPosition; v.y = Snap(Lerp(s, endValue, p), snapping); target.localPosition = v; });
        }
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            var s = Vector3.zero;
            return Make(target, duration, () => s = target.localScale, p => target.localScale = Lerp(s, endValue, p));
        }
        public static Tweener DOScale(this Transform target, float endValue, float duration) => target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        // Euler angles; Fast takes the short way round on each axis.
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Vector3 s = Vector3.zero, d = Vector3.zero;
            return Make(target, duration, () =>
            {
                s = target.localEulerAngles; d = endValue - s;
                // Only Fast wraps the angles. WorldAxisAdd and LocalAxisAdd also tween to endValue
                // as an absolute rotation here, while DOTween adds endValue to the current
                // rotation for those modes.
                if (mode == RotateMode.Fast) d = new Vector3(Wrap(d.x), Wrap(d.y), Wrap(d.z));
            }, p => target.localEulerAngles = s + d * p);
        }
        static float Wrap(float a) { a %= 360f; if (a > 180f) a -= 360f; else if (a < -180f) a += 360f; return a; }

        // Moves through the current position and the waypoints at constant speed (CatmullRom: smooth curve).
        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear,
            PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
        {
            List<Vector3> pts = null; float[] cum = null;
            return Make(target, duration, () =>
            {
                var wp = new List<Vector3> { target.position };
                if (path != null) wp.AddRange(path);
                // CubicBezier is treated like Linear here and runs straight between the waypoints,
                // while DOTween reads the extra control points it needs for a Bezier path.
                pts = pathType == PathType.CatmullRom ? CatmullRom(wp, Math.Max(1, resolution)) : wp;
                cum = new float[pts.Count];
                for (int i = 1; i < pts.Count; i++) cum[i] = cum[i - 1] + (pts[i] - pts[i - 1]).magnitude;
            }, p => target.position = PointAt(pts, cum, p));
        }

        static List<Vector3> CatmullRom(List<Vector3> w, int res)
        {
            var r = new List<Vector3> { w[0] };
            for (int i = 0; i < w.Count - 1; i++)
            {
                Vector3 p0 = w[Math.Max(i - 1, 0)], p1 = w[i], p2 = w[i + 1], p3 = w[Math.Min(i + 2, w.Count - 1)];
                for (int j = 1; j <= res; j++)
                {
                    float t = (float)j / res, t2 = t * t, t3 = t2 * t;
                    r.Add(0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3));
                }
            }
            return r;
        }

        static Vector3 PointAt(List<Vector3> pts, float[] cum, float p)
        {
            float total = cum[cum.Length - 1];
            if (total <= 0 || p >= 1f) return pts[pts.Count - 1];
            float d = Math.Max(0f, p) * total;
            int i = 1;
            while (i < cum.Length - 1 && cum[i] < d) i++;
            float seg = cum[i] - cum[i - 1];
            return seg <= 0 ? pts[i] : Lerp(pts[i - 1], pts[i], (d - cum[i - 1]) / seg);
        }

        // Shakes localPosition in X/Y around where it started (fading out if asked) and ends back there.
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10,
            float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            var s = Vector3.zero; Vector3[] offs = null;
            var tw = Make(target, duration, () =>
            {
                s = target.localPosition;
                int n = Math.Max(2, (int)Math.Round(vibrato * duration));
                offs = new Vector3[n + 1];
                double ang = shakeRandom.NextDouble() * 360;
                for (int i = 1; i < n; i++)
                {
                    float a = strength * (fadeOut ? 1f - (float)i / n : 1f);
                    ang += 180 + (shakeRandom.NextDouble() * 2 - 1) * randomness;
                    double rad = ang * Math.PI / 180;
                    offs[i] = new Vector3((float)Math.Cos(rad) * a, (float)Math.Sin(rad) * a, 0);
                }
            }, p =>
            {
                float x = Math.Min(Math.Max(p, 0f), 1f) * (offs.Length - 1);
                int i = Math.Min((int)x, offs.Length - 2);
                target.localPosition = Snap(s + Lerp(offs[i], offs[i + 1], x - i), snapping);
            });
            tw.ease = Ease.Linear;
            return tw;
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            var s = Vector2.zero;
            return Make(target, duration, () => s = target.anchoredPosition,
                p => target.anchoredPosition = new Vector2(Snap(Lerp(s.x, endValue.x, p), snapping), Snap(Lerp(s.y, endValue.y, p), snapping)));
        }
        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            float s = 0;
            return Make(target, duration, () => s = target.anchoredPosition.x,
                p => target.anchoredPosition = new Vector2(Snap(Lerp(s, endValue, p), snapping), target.anchoredPosition.y));
        }
        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            float s = 0;
            return Make(target, duration, () => s = target.anchoredPosition.y,
                p => target.anchoredPosition = new Vector2(target.anchoredPosition.x, Snap(Lerp(s, endValue, p), snapping)));
        }

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
    }
}
