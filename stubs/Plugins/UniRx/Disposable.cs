// Stand-in of UniRx's Disposable (namespace UniRx): the do-nothing IDisposable, Rx.NET's.
using System;

namespace UniRx
{
    public static class Disposable
    {
        public static readonly IDisposable Empty = System.Reactive.Disposables.Disposable.Empty;
    }
}
