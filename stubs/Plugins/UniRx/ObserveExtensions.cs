// Stand-in of UniRx's ObserveEveryValueChanged (namespace UniRx): sends the selected value at
// once on subscribe, then polls it every frame on the frame loop and sends it each time it
// changes; ends when the source, if an engine object, is destroyed.
using System;
using System.Collections.Generic;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    /// <summary>
    /// A subscription sends OnError and stops if the selector throws, both on the first read and on
    /// any later frame. Destruction of an engine object is detected by its comparing equal to null,
    /// both before the first read and on each frame.
    /// </summary>
    public static class ObserveExtensions
    {
        public static IObservable<TProperty> ObserveEveryValueChanged<TSource, TProperty>(this TSource source, Func<TSource, TProperty> propertySelector)
            where TSource : class
        {
            return Rx.Create<TProperty>(observer =>
            {
                var unityObject = source as UnityEngine.Object;
                bool isUnityObject = source is UnityEngine.Object;
                if (isUnityObject && unityObject == null)
                {
                    observer.OnCompleted();
                    return Disposable.Empty;
                }
                TProperty previous;
                try
                {
                    previous = propertySelector(source);
                }
                catch (Exception ex)
                {
                    observer.OnError(ex);
                    return Disposable.Empty;
                }
                observer.OnNext(previous);
                var comparer = EqualityComparer<TProperty>.Default;
                return MainThreadDispatcher.EveryFrame(() =>
                {
                    if (isUnityObject && unityObject == null)
                    {
                        observer.OnCompleted();
                        return false;
                    }
                    TProperty current;
                    try
                    {
                        current = propertySelector(source);
                    }
                    catch (Exception ex)
                    {
                        observer.OnError(ex);
                        return false;
                    }
                    if (!comparer.Equals(current, previous))
                    {
                        previous = current;
                        observer.OnNext(current);
                    }
                    return true;
                });
            });
        }
    }
}
