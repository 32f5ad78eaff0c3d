// Stand-in for UniRx (reactive extensions for Unity) on System.IObservable<T>: frame-loop timers, Subject, ReactiveProperty, operators src uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.ExceptionServices;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UniRx.Triggers;

namespace UniRx
{
    [Serializable]
    public struct Unit : IEquatable<Unit>
    {
        public static readonly Unit Default = new Unit();
        public bool Equals(Unit other) => true;
        public override bool Equals(object obj) => obj is Unit;
        public override int GetHashCode() => 0;
        public override string ToString() => "()";
        public static bool operator ==(Unit a, Unit b) => true;
        public static bool operator !=(Unit a, Unit b) => false;
    }

    public static class Disposable
    {
        public static readonly IDisposable Empty = new ActionDisposable(null);
        public static IDisposable Create(Action disposeAction) => new ActionDisposable(disposeAction);
    }

    sealed class ActionDisposable : IDisposable
    {
        Action action;
        public ActionDisposable(Action action) { this.action = action; }
        public void Dispose() { var a = action; action = null; a?.Invoke(); }
    }

    public sealed class CompositeDisposable : ICollection<IDisposable>, IDisposable
    {
        readonly List<IDisposable> list = new List<IDisposable>();
        public CompositeDisposable() { }
        public CompositeDisposable(params IDisposable[] disposables) { foreach (var d in disposables) Add(d); }
        public bool IsDisposed { get; private set; }
        public int Count => list.Count;
        public bool IsReadOnly => false;
        public void Add(IDisposable item) { if (item == null) return; if (IsDisposed) item.Dispose(); else list.Add(item); }
        public bool Remove(IDisposable item) { if (!list.Remove(item)) return false; item.Dispose(); return true; }
        public void Clear() { var a = list.ToArray(); list.Clear(); foreach (var d in a) d.Dispose(); }
        public void Dispose() { if (IsDisposed) return; IsDisposed = true; Clear(); }
        public bool Contains(IDisposable item) => list.Contains(item);
        public void CopyTo(IDisposable[] array, int arrayIndex) => list.CopyTo(array, arrayIndex);
        public IEnumerator<IDisposable> GetEnumerator() => new List<IDisposable>(list).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface ISubject<T> : IObserver<T>, IObservable<T> { }

    // Observer built from delegates; a missing onError rethrows, as UniRx does.
    sealed class AnonObserver<T> : IObserver<T>
    {
        readonly Action<T> next; readonly Action<Exception> error; readonly Action done;
        public AnonObserver(Action<T> next, Action<Exception> error, Action done) { this.next = next; this.error = error; this.done = done; }
        public void OnNext(T value) => next?.Invoke(value);
        public void OnError(Exception e) { if (error != null) error(e); else ExceptionDispatchInfo.Capture(e).Throw(); }
        public void OnCompleted() => done?.Invoke();
    }

    // Forwards to the subscriber until a terminal message or Dispose; then detaches from upstream and stays silent.
    sealed class Sink<T> : IObserver<T>, IDisposable
    {
        readonly IObserver<T> down; IDisposable upstream; bool stopped;
        public Sink(IObserver<T> down) { this.down = down; }
        public void SetUpstream(IDisposable d) { if (stopped) d?.Dispose(); else upstream = d; }
        public void OnNext(T value) { if (!stopped) down.OnNext(value); }
        public void OnError(Exception e) { if (stopped) return; Dispose(); down.OnError(e); }
        public void OnCompleted() { if (stopped) return; Dispose(); down.OnCompleted(); }
        public void Dispose() { stopped = true; var u = upstream; upstream = null; u?.Dispose(); }
    }

    sealed class AnonObservable<T> : IObservable<T>
    {
        readonly Func<IObserver<T>, IDisposable> subscribe;
        public AnonObservable(Func<IObserver<T>, IDisposable> subscribe) { this.subscribe = subscribe; }
        public IDisposable Subscribe(IObserver<T> observer)
        {
            var sink = new Sink<T>(observer);
            sink.SetUpstream(subscribe(sink));
            return sink;
        }
    }

    // Marks one engine run: EngineLoop.Reset destroys it (and clears OnUpdate), so a dead marker means "hook again".
    sealed class LoopMarker : ScriptableObject { }

    // Per-frame steps run on EngineLoop.OnUpdate (main thread, virtual time). A step added during a frame first runs
    // on the next frame; it returns false when finished. After EngineLoop.Reset it hooks itself again and drops old steps.
    static class FrameDriver
    {
        sealed class Item : IDisposable { public Func<bool> step; public int born; public bool dead; public void Dispose() => dead = true; }
        static readonly List<Item> items = new List<Item>();
        static LoopMarker marker;

        public static IDisposable Run(Func<bool> step)
        {
            if (marker == null)
            {
                items.Clear();
                marker = ScriptableObject.CreateInstance<LoopMarker>();
                marker.hideFlags = HideFlags.HideAndDontSave;
                EngineLoop.OnUpdate -= Tick; EngineLoop.OnUpdate += Tick;
            }
            var it = new Item { step = step, born = Time.frameCount };
            items.Add(it);
            return it;
        }

        // Calls action once `seconds` of scaled game time have passed (never in the current frame).
        public static IDisposable After(double seconds, Action action)
        {
            double t = 0;
            return Run(() => { t += Time.deltaTime; if (t + 1e-5 < seconds) return true; action(); return false; });
        }

        public static IDisposable AfterFrames(int frames, Action action)
        {
            int c = 0;
            return Run(() => { if (++c < frames) return true; action(); return false; });
        }

        static void Tick()
        {
            int f = Time.frameCount;
            foreach (var it in items.ToArray())
            {
                if (it.dead || it.born == f) continue;
                try { if (!it.step()) it.dead = true; }
                catch (Exception e) { it.dead = true; Debug.LogException(e); }
            }
            items.RemoveAll(i => i.dead);
        }
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source) => source.Subscribe(new AnonObserver<T>(null, null, null));
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) => source.Subscribe(new AnonObserver<T>(onNext, null, null));
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError) => source.Subscribe(new AnonObserver<T>(onNext, onError, null));
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action onCompleted) => source.Subscribe(new AnonObserver<T>(onNext, null, onCompleted));
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted) => source.Subscribe(new AnonObserver<T>(onNext, onError, onCompleted));
    }

    public static partial class Observable
    {
        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) => new AnonObservable<T>(subscribe);

        static IObserver<T> Relay<T, R>(IObserver<R> down, Action<T> next, Action done = null) => new AnonObserver<T>(next, down.OnError, done ?? down.OnCompleted);

        // ---- time sources (scaled game time / frames, main thread) ----
        public static IObservable<long> Timer(TimeSpan dueTime) => TimeCore(dueTime.TotalSeconds, null);
        public static IObservable<long> Timer(TimeSpan dueTime, TimeSpan period) => TimeCore(dueTime.TotalSeconds, period.TotalSeconds);
        public static IObservable<long> Interval(TimeSpan period) => TimeCore(period.TotalSeconds, period.TotalSeconds);
        public static IObservable<long> TimerFrame(int dueTimeFrameCount) => FrameCore(dueTimeFrameCount, null);
        public static IObservable<long> TimerFrame(int dueTimeFrameCount, int periodFrameCount) => FrameCore(dueTimeFrameCount, periodFrameCount);
        public static IObservable<long> IntervalFrame(int intervalFrameCount) => FrameCore(intervalFrameCount, intervalFrameCount);

        public static IObservable<long> EveryUpdate() => Create<long>(o => { long n = 0; return FrameDriver.Run(() => { o.OnNext(n++); return true; }); });
        public static IObservable<Unit> NextFrame() => Create<Unit>(o => FrameDriver.AfterFrames(1, () => { o.OnNext(Unit.Default); o.OnCompleted(); }));

        static IObservable<long> TimeCore(double due, double? period) => Create<long>(o =>
        {
            double wait = Math.Max(0, due), t = 0; long n = 0;
            return FrameDriver.Run(() =>
            {
                t += Time.deltaTime;
                if (t + 1e-5 < wait) return true;
                o.OnNext(n++);
                if (period == null) { o.OnCompleted(); return false; }
                t = Math.Max(0, t - wait); wait = Math.Max(0, period.Value);
                return true;
            });
        });

        static IObservable<long> FrameCore(int due, int? period) => Create<long>(o =>
        {
            int c = 0, wait = due; long n = 0;
            return FrameDriver.Run(() =>
            {
                if (++c < wait) return true;
                o.OnNext(n++);
                if (period == null) { o.OnCompleted(); return false; }
                c = 0; wait = period.Value;
                return true;
            });
        });

        // ---- operators ----
        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) =>
            Create<T>(o => source.Subscribe(Relay<T, T>(o, v => { if (predicate(v)) o.OnNext(v); })));

        public static IObservable<R> Select<T, R>(this IObservable<T> source, Func<T, R> selector) =>
            Create<R>(o => source.Subscribe(Relay<T, R>(o, v => o.OnNext(selector(v)))));

        public static IObservable<T> Take<T>(this IObservable<T> source, int count) => Create<T>(o =>
        {
            if (count <= 0) { o.OnCompleted(); return Disposable.Empty; }
            int left = count;
            return source.Subscribe(Relay<T, T>(o, v => { if (left <= 0) return; left--; o.OnNext(v); if (left == 0) o.OnCompleted(); }));
        });

        public static IObservable<T> Skip<T>(this IObservable<T> source, int count) => Create<T>(o =>
        {
            int left = count;
            return source.Subscribe(Relay<T, T>(o, v => { if (left > 0) left--; else o.OnNext(v); }));
        });

        public static IObservable<T> First<T>(this IObservable<T> source) => Create<T>(o =>
        {
            bool got = false;
            return source.Subscribe(Relay<T, T>(o, v => { if (got) return; got = true; o.OnNext(v); o.OnCompleted(); },
                () => o.OnError(new InvalidOperationException("sequence is empty"))));
        });

        public static IObservable<T> TakeUntil<T, TOther>(this IObservable<T> source, IObservable<TOther> other) => Create<T>(o =>
        {
            var d = new CompositeDisposable();
            d.Add(other.Subscribe(Relay<TOther, T>(o, _ => o.OnCompleted(), () => { })));
            d.Add(source.Subscribe(o));
            return d;
        });

        // Subscribes again each time the source completes (like UniRx, loops forever on a source that completes at once).
        public static IObservable<T> Repeat<T>(this IObservable<T> source) => Create<T>(o =>
        {
            bool stop = false; IDisposable current = null;
            Action sub = null;
            sub = () => { if (stop) return; current?.Dispose(); current = source.Subscribe(Relay<T, T>(o, o.OnNext, () => sub())); };
            sub();
            return Disposable.Create(() => { stop = true; current?.Dispose(); });
        });

        public static IObservable<IList<T>> Buffer<T, TWindowBoundary>(this IObservable<T> source, IObservable<TWindowBoundary> windowBoundaries) => Create<IList<T>>(o =>
        {
            var list = new List<T>();
            var d = new CompositeDisposable();
            d.Add(source.Subscribe(Relay<T, IList<T>>(o, v => list.Add(v), () => { o.OnNext(list); o.OnCompleted(); })));
            d.Add(windowBoundaries.Subscribe(Relay<TWindowBoundary, IList<T>>(o, _ => { var l = list; list = new List<T>(); o.OnNext(l); })));
            return d;
        });

        // Emits the last value once dueTime of game time passed without a newer one.
        public static IObservable<T> Throttle<T>(this IObservable<T> source, TimeSpan dueTime) => Create<T>(o =>
        {
            IDisposable timer = null; T last = default; bool has = false;
            var d = source.Subscribe(Relay<T, T>(o,
                v => { last = v; has = true; timer?.Dispose(); timer = FrameDriver.After(dueTime.TotalSeconds, () => { has = false; o.OnNext(last); }); },
                () => { timer?.Dispose(); if (has) o.OnNext(last); o.OnCompleted(); }));
            return Disposable.Create(() => { timer?.Dispose(); d.Dispose(); });
        });

        public static IObservable<T> DelayFrame<T>(this IObservable<T> source, int frameCount) => Create<T>(o =>
        {
            var d = new CompositeDisposable();
            void Later(Action a) { IDisposable h = null; h = FrameDriver.AfterFrames(frameCount, () => { d.Remove(h); a(); }); d.Add(h); }
            d.Add(source.Subscribe(new AnonObserver<T>(v => Later(() => o.OnNext(v)), o.OnError, () => Later(o.OnCompleted))));
            return d;
        });

        // Publish().RefCount(): one subscription to the source shared by all current subscribers.
        public static IObservable<T> Share<T>(this IObservable<T> source)
        {
            var subject = new Subject<T>();
            IDisposable connection = null; int count = 0;
            return Create<T>(o =>
            {
                var d = subject.Subscribe(o);
                if (count++ == 0) connection = source.Subscribe(subject);
                return Disposable.Create(() => { d.Dispose(); if (--count == 0) { connection?.Dispose(); connection = null; } });
            });
        }

        public static IObservable<Unit> AsObservable(this UnityEvent unityEvent) => Create<Unit>(o =>
        {
            UnityAction h = () => o.OnNext(Unit.Default);
            unityEvent.AddListener(h);
            return Disposable.Create(() => unityEvent.RemoveListener(h));
        });

        public static IObservable<T> AsObservable<T>(this UnityEvent<T> unityEvent) => Create<T>(o =>
        {
            UnityAction<T> h = v => o.OnNext(v);
            unityEvent.AddListener(h);
            return Disposable.Create(() => unityEvent.RemoveListener(h));
        });
    }

    // WWW requests as observables: the request starts on Subscribe; OnNext(www) then OnCompleted when it is done,
    // OnError(WWWErrorException) when it failed. Disposing before the answer cancels it.
    public static class ObservableWWW
    {
        /// <summary>
        /// The progress argument is ignored in this stub for all three requests, whereas UniRx
        /// reports download progress through it.
        /// </summary>
        public static IObservable<WWW> GetWWW(string url, Dictionary<string, string> headers = null, IProgress<float> progress = null)
            => Fetch(() => new WWW(url, null, headers));
        public static IObservable<WWW> PostWWW(string url, WWWForm content, IProgress<float> progress = null)
            => Fetch(() => new WWW(url, content));
        public static IObservable<WWW> PostWWW(string url, WWWForm content, Dictionary<string, string> headers, IProgress<float> progress = null)
            => Fetch(() => { var h = content.headers; if (headers != null) foreach (var kv in headers) h[kv.Key] = kv.Value; return new WWW(url, content.data, h); });

        static IObservable<WWW> Fetch(Func<WWW> start) => Observable.Create<WWW>(o =>
        {
            var www = start();
            var poll = FrameDriver.Run(() =>
            {
                if (!www.isDone) return true;
                if (!string.IsNullOrEmpty(www.error)) o.OnError(new WWWErrorException(www));
                else { o.OnNext(www); o.OnCompleted(); }
                return false;
            });
            return Disposable.Create(() => { poll.Dispose(); if (!www.isDone) www.Dispose(); });
        });
    }

    public class WWWErrorException : Exception
    {
        public string RawErrorMessage { get; }
        public bool HasResponse { get; }
        public string Text { get; }
        public System.Net.HttpStatusCode StatusCode { get; }
        public Dictionary<string, string> ResponseHeaders { get; }
        public WWW WWW { get; }

        public WWWErrorException(WWW www) : base(www.error)
        {
            WWW = www; RawErrorMessage = www.error; ResponseHeaders = www.responseHeaders; Text = www.text;
            var parts = RawErrorMessage.Split(' ');
            if (parts.Length > 0 && int.TryParse(parts[0], out var code)) { HasResponse = true; StatusCode = (System.Net.HttpStatusCode)code; }
        }

        public override string ToString() => string.IsNullOrEmpty(Text) ? RawErrorMessage : RawErrorMessage + " " + Text;
    }

    public sealed class Subject<T> : ISubject<T>, IDisposable
    {
        sealed class Entry : IDisposable { public IObserver<T> o; public bool live = true; public Subject<T> owner; public void Dispose() { live = false; owner.entries.Remove(this); } }
        readonly List<Entry> entries = new List<Entry>();
        bool stopped, disposed; Exception error;

        public bool HasObservers => entries.Count > 0;
        public void OnNext(T value) { if (stopped || disposed) return; foreach (var e in entries.ToArray()) if (e.live) e.o.OnNext(value); }
        public void OnError(Exception e) { if (stopped || disposed) return; stopped = true; error = e; foreach (var x in Drain()) x.o.OnError(e); }
        public void OnCompleted() { if (stopped || disposed) return; stopped = true; foreach (var x in Drain()) x.o.OnCompleted(); }
        Entry[] Drain() { var a = entries.ToArray(); entries.Clear(); return a; }
        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (disposed) throw new ObjectDisposedException("Subject");
            if (error != null) { observer.OnError(error); return Disposable.Empty; }
            if (stopped) { observer.OnCompleted(); return Disposable.Empty; }
            var e = new Entry { o = observer, owner = this };
            entries.Add(e);
            return e;
        }
        public void Dispose() { disposed = true; foreach (var e in Drain()) e.live = false; }
    }

    // Holds a value; subscribers get the current value at once and then each change (equal values are not repeated).
    public class ReactiveProperty<T> : IObservable<T>, IDisposable
    {
        T value;
        [NonSerialized] Subject<T> publisher;
        [NonSerialized] bool disposed;
        public ReactiveProperty() : this(default(T)) { }
        public ReactiveProperty(T initialValue) { value = initialValue; }

        public T Value
        {
            get => value;
            set { if (EqualityComparer<T>.Default.Equals(this.value, value)) return; SetValueAndForceNotify(value); }
        }
        public bool HasValue => true;
        public void SetValueAndForceNotify(T value) { this.value = value; if (!disposed) publisher?.OnNext(value); }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (disposed) { observer.OnCompleted(); return Disposable.Empty; }
            if (publisher == null) publisher = new Subject<T>();
            var d = publisher.Subscribe(observer);
            observer.OnNext(value);
            return d;
        }

        public void Dispose() { if (disposed) return; disposed = true; var p = publisher; publisher = null; p?.OnCompleted(); }
        public override string ToString() => value == null ? "null" : value.ToString();
    }

    /// <summary>
    /// Unlike UniRx, this collection raises no add, remove, move or replace notifications and its
    /// Dispose does nothing, so it behaves as a plain Collection.
    /// </summary>
    public class ReactiveCollection<T> : Collection<T>, IDisposable
    {
        public ReactiveCollection() { }
        public ReactiveCollection(IEnumerable<T> collection) { foreach (var x in collection) Add(x); }
        public ReactiveCollection(List<T> list) : base(new List<T>(list)) { }
        public void Dispose() { }
    }

    public static class ReactiveCollectionExtensions
    {
        public static ReactiveCollection<T> ToReactiveCollection<T>(this IEnumerable<T> source) => new ReactiveCollection<T>(source);
    }

    public static class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, ICollection<IDisposable> container) where T : IDisposable
        {
            if (container == null) throw new ArgumentNullException(nameof(container));
            container.Add(disposable);
            return disposable;
        }

        // Disposes when the GameObject is destroyed (at once if it already is).
        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
        {
            if (gameObject == null) { disposable.Dispose(); return disposable; }
            var trigger = gameObject.GetComponent<ObservableDestroyTrigger>();
            if (trigger == null) trigger = gameObject.AddComponent<ObservableDestroyTrigger>();
            trigger.Add(disposable);
            return disposable;
        }

        public static T AddTo<T>(this T disposable, Component gameObjectComponent) where T : IDisposable
        {
            if (gameObjectComponent == null) { disposable.Dispose(); return disposable; }
            return disposable.AddTo(gameObjectComponent.gameObject);
        }
    }

    public static class UnityUIComponentExtensions
    {
        public static IObservable<Unit> OnClickAsObservable(this Button button) => button.onClick.AsObservable();

        // Emits the current isOn at once, then each change.
        public static IObservable<bool> OnValueChangedAsObservable(this Toggle toggle) => Observable.Create<bool>(o =>
        {
            o.OnNext(toggle.isOn);
            return toggle.onValueChanged.AsObservable().Subscribe(o);
        });
    }
}

namespace UniRx.Triggers
{
    // Hidden helper of AddTo(GameObject): disposes what was added when its GameObject is destroyed.
    public class ObservableDestroyTrigger : MonoBehaviour
    {
        [NonSerialized] CompositeDisposable disposables;
        [NonSerialized] bool awake, watched;

        void Awake() { awake = true; }
        void OnDestroy() { disposables?.Dispose(); }

        internal void Add(IDisposable d)
        {
            if (disposables == null) disposables = new CompositeDisposable();
            disposables.Add(d);
            // Unity sends OnDestroy only to components that were awake; watch a never-active object from the frame loop.
            if (!awake && !watched)
            {
                watched = true;
                FrameDriver.Run(() => { if (this == null) { disposables.Dispose(); return false; } if (!awake) return true; watched = false; return false; });
            }
        }
    }
}
