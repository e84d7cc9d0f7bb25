// Stand-in of UniRx's Subscribe(onNext) extension, handed on to Rx.NET. It sits in the global
// namespace, not in UniRx: Rx.NET's own System.ObservableExtensions.Subscribe has the same
// signature, and the game's files import both System and UniRx, where the two would be
// ambiguous; C# looks for extension methods in the global namespace before the imported ones.
using System;

public static class UniRxObservableExtensions
{
    public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
    {
        return System.ObservableExtensions.Subscribe(source, onNext);
    }
}
