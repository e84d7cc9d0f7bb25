// Stand-in of UniRx's MainThreadDispatcher and MainThread scheduler (namespace UniRx): a hidden
// MonoBehaviour that the engine stand-in's frame loop updates. Its Update advances a clock by the
// scaled Time.deltaTime, runs the timed work that has come due (Interval, DelaySubscription,
// through an Rx.NET IScheduler) and the per-frame pollers (ObserveEveryValueChanged), all on
// the frame loop's thread. It is made on first use and made again if it was destroyed.
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using UnityEngine;

namespace UniRx
{
    sealed class MainThreadDispatcher : MonoBehaviour
    {
        static MainThreadDispatcher _instance;
        /// <summary>Seconds of scaled game time the dispatchers have run; never goes back.</summary>
        static double _clock;

        readonly List<ScheduledItem> _scheduled = new List<ScheduledItem>();
        readonly List<Poller> _pollers = new List<Poller>();

        internal static double clock { get { return _clock; } }

        static MainThreadDispatcher instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("MainThreadDispatcher");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<MainThreadDispatcher>();
                }
                return _instance;
            }
        }

        /// <summary>Runs work once delaySeconds of game time have passed, in a later frame.</summary>
        internal static IDisposable Schedule(double delaySeconds, Func<IDisposable> work)
        {
            var item = new ScheduledItem(_clock + Math.Max(0.0, delaySeconds), work);
            instance._scheduled.Add(item);
            return item;
        }

        /// <summary>Calls step once a frame until it returns false or the handle is disposed.</summary>
        internal static IDisposable EveryFrame(Func<bool> step)
        {
            var poller = new Poller(step);
            instance._pollers.Add(poller);
            return poller;
        }

        void Update()
        {
            _clock += Time.deltaTime;
            var due = _scheduled.FindAll(i => i.due <= _clock);
            if (due.Count > 0)
            {
                _scheduled.RemoveAll(i => i.due <= _clock);
                due.Sort((a, b) => a.due.CompareTo(b.due));
                foreach (var item in due) item.Run();
            }
            foreach (var poller in _pollers.ToArray())
            {
                if (poller.disposed || !poller.step())
                {
                    poller.disposed = true;
                    _pollers.Remove(poller);
                }
            }
        }

        sealed class ScheduledItem : IDisposable
        {
            readonly Func<IDisposable> _work;
            IDisposable _inner;
            bool _disposed;
            public readonly double due;

            public ScheduledItem(double due, Func<IDisposable> work)
            {
                this.due = due;
                _work = work;
            }

            public void Run()
            {
                if (_disposed) return;
                var inner = _work();
                if (_disposed) { if (inner != null) inner.Dispose(); }
                else _inner = inner;
            }

            public void Dispose()
            {
                _disposed = true;
                if (_inner != null) _inner.Dispose();
            }
        }

        sealed class Poller : IDisposable
        {
            public readonly Func<bool> step;
            public bool disposed;
            public Poller(Func<bool> step) { this.step = step; }
            public void Dispose() { disposed = true; }
        }
    }

    /// <summary>Rx.NET's view of the dispatcher: time is the frame loop's scaled game time.</summary>
    sealed class MainThreadScheduler : IScheduler
    {
        internal static readonly MainThreadScheduler Instance = new MainThreadScheduler();
        static readonly DateTimeOffset Origin = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);

        public DateTimeOffset Now { get { return Origin + TimeSpan.FromSeconds(MainThreadDispatcher.clock); } }

        public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
        {
            return Schedule(state, TimeSpan.Zero, action);
        }

        public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            return MainThreadDispatcher.Schedule(dueTime.TotalSeconds, () => action(this, state));
        }

        public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            return Schedule(state, dueTime - Now, action);
        }
    }
}
