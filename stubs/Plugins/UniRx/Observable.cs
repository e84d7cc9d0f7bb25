// Stand-in of UniRx's Observable (namespace UniRx): the factories and operators the game calls,
// handed on to Rx.NET (System.Reactive.Linq). Time runs on the frame loop (MainThreadScheduler).
using System;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static class Observable
    {
        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) { return Rx.Create(subscribe); }

        public static IObservable<T> Empty<T>() { return Rx.Empty<T>(); }

        /// <summary>0, 1, 2, … once every period of game time, from the frame loop.</summary>
        public static IObservable<long> Interval(TimeSpan period) { return Rx.Interval(period, MainThreadScheduler.Instance); }

        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector) { return Rx.Select(source, selector); }

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) { return Rx.Where(source, predicate); }

        public static IObservable<T> Take<T>(this IObservable<T> source, int count) { return Rx.Take(source, count); }

        public static IObservable<T> DistinctUntilChanged<T>(this IObservable<T> source) { return Rx.DistinctUntilChanged(source); }

        /// <summary>Subscribes to source after dueTime of game time, on the frame loop.</summary>
        public static IObservable<T> DelaySubscription<T>(this IObservable<T> source, TimeSpan dueTime)
        {
            return Rx.DelaySubscription(source, dueTime, MainThreadScheduler.Instance);
        }

        public static IObservable<T> Retry<T>(this IObservable<T> source, int retryCount) { return Rx.Retry(source, retryCount); }

        public static IObservable<T> Catch<T, TException>(this IObservable<T> source, Func<TException, IObservable<T>> errorHandler)
            where TException : Exception
        {
            return Rx.Catch(source, errorHandler);
        }
    }
}
