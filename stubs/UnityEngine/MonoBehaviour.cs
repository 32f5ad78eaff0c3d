// Stand-in for the Unity engine (UnityEngine core): MonoBehaviour, coroutines, yield instructions, Invoke.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_started;
        public bool useGUILayout { get; set; } = true;

        public Coroutine StartCoroutine(IEnumerator routine) => StartCo(routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = EngineLoop.FindMethod(GetType(), methodName, value == null ? 0 : 1) ?? EngineLoop.FindMethod(GetType(), methodName, 1);
            if (m == null) { Debug.LogError($"Coroutine '{methodName}' couldn't be started!"); return null; }
            var e = m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }) as IEnumerator;
            return e == null ? null : StartCo(e, methodName);
        }

        Coroutine StartCo(IEnumerator routine, string name)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_gameObject == null || !m_gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name ?? this.name}' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine, name);
            EngineLoop.s_coroutines.Add(c);
            c.Advance();
            return c;
        }

        public void StopCoroutine(Coroutine routine) { routine?.Stop(); }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in EngineLoop.s_coroutines.ToArray()) if (c.m_owner == this && ReferenceEquals(c.m_root, routine)) c.Stop();
        }
        public void StopCoroutine(string methodName)
        {
            foreach (var c in EngineLoop.s_coroutines.ToArray()) if (c.m_owner == this && c.m_method == methodName) c.Stop();
        }
        public void StopAllCoroutines()
        {
            foreach (var c in EngineLoop.s_coroutines.ToArray()) if (ReferenceEquals(c.m_owner, this)) c.Stop();
        }

        public void Invoke(string methodName, float time) => EngineLoop.AddTimer(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineLoop.AddTimer(this, methodName, time, repeatRate);
        public void CancelInvoke() => EngineLoop.s_timers.RemoveAll(t => ReferenceEquals(t.owner, this));
        public void CancelInvoke(string methodName) => EngineLoop.s_timers.RemoveAll(t => ReferenceEquals(t.owner, this) && t.method == methodName);
        public bool IsInvoking() => EngineLoop.s_timers.Exists(t => ReferenceEquals(t.owner, this));
        public bool IsInvoking(string methodName) => EngineLoop.s_timers.Exists(t => ReferenceEquals(t.owner, this) && t.method == methodName);

        public static void print(object message) => Debug.Log(message);
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_root;
        internal readonly string m_method;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done, m_endOfFrame;
        int m_resumeFrame;
        float m_resumeTime = float.MinValue;
        bool m_realtime;
        object m_waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator root, string method) { m_owner = owner; m_root = root; m_method = method; m_stack.Push(root); }

        internal void Stop() { m_done = true; m_stack.Clear(); }

        internal bool Ready
        {
            get
            {
                if (m_done || m_endOfFrame || Time.frameCount < m_resumeFrame) return false;
                if ((m_realtime ? Time.unscaledTime : Time.time) < m_resumeTime - 1e-5f) return false;
                switch (m_waitFor)
                {
                    case Coroutine c: return c.m_done;
                    case CustomYieldInstruction y: return !Keep(y);
                    case AsyncOperation a: return a.isDone;
                }
                return true;
            }
        }

        static bool Keep(CustomYieldInstruction y)
        {
            try { return y.keepWaiting; } catch (Exception e) { Debug.LogException(e); return false; }
        }

        // runs the routine up to its next yield that has to wait
        internal void Advance()
        {
            m_endOfFrame = false; m_waitFor = null; m_realtime = false; m_resumeTime = float.MinValue;
            while (!m_done && m_stack.Count > 0)
            {
                var e = m_stack.Peek();
                bool moved;
                try { moved = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); Stop(); return; }
                if (m_done) return;
                if (!moved) { m_stack.Pop(); continue; }
                var y = e.Current;
                m_resumeFrame = Time.frameCount + 1;
                switch (y)
                {
                    case WaitForSeconds w: m_resumeTime = Time.time + w.m_seconds; return;
                    case WaitForSecondsRealtime w: m_realtime = true; m_resumeTime = Time.unscaledTime + w.waitTime; return;
                    case WaitForEndOfFrame _: m_endOfFrame = true; return;
                    case CustomYieldInstruction c: if (!Keep(c)) continue; m_waitFor = c; return;
                    case Coroutine c: if (c.m_done) continue; m_waitFor = c; return;
                    case AsyncOperation a: if (a.isDone) continue; m_waitFor = a; return;
                    case IEnumerator nested: m_stack.Push(nested); continue;
                    default: return;
                }
            }
            m_done = true;
            // a routine waiting on this one goes on at once, as in Unity
            foreach (var w in EngineLoop.s_coroutines.ToArray())
                if (ReferenceEquals(w.m_waitFor, this) && w.Ready && w.m_owner.m_gameObject != null && w.m_owner.m_gameObject.activeInHierarchy) w.Advance();
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    /// <summary>
    /// Advance has no case for WaitForFixedUpdate, so yielding one only waits for a later frame,
    /// like a null yield. Unity instead resumes the routine after the next physics step.
    /// </summary>
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime { get; set; }
        float m_until = -1f;
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_until < 0f) m_until = Time.unscaledTime + waitTime;
                if (Time.unscaledTime < m_until - 1e-5f) return true;
                m_until = -1f; return false;
            }
        }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;
        public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting => !m_predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;
        public WaitWhile(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting => m_predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        bool m_isDone;
        Action<AsyncOperation> m_completed;
        public bool isDone => m_isDone;
        /// <summary>
        /// Progress jumps straight from 0 to 1 on completion. Unity reports partial progress while
        /// an operation is running.
        /// </summary>
        public float progress => m_isDone ? 1f : 0f;
        public int priority { get; set; }
        /// <summary>
        /// This flag is stored, but Complete and isDone never read it here. In Unity, a scene load
        /// with this set to false stops at 0.9 progress and does not finish.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed
        {
            add { if (m_isDone) value?.Invoke(this); else m_completed += value; }
            remove { m_completed -= value; }
        }
        internal void Complete() { if (m_isDone) return; m_isDone = true; var c = m_completed; m_completed = null; c?.Invoke(this); }
    }
    public class ResourceRequest : AsyncOperation
    {
        internal Object m_asset;
        public Object asset => m_asset;
    }
}
