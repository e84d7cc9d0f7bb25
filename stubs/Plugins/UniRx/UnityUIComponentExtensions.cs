// Stand-in of UniRx's UI helpers (namespace UniRx): a Toggle's value as an observable (its
// current value on subscribe, then each change) and an observable of strings written to a Text.
using System;
using UnityEngine.Events;
using UnityEngine.UI;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static class UnityUIComponentExtensions
    {
        public static IObservable<bool> OnValueChangedAsObservable(this Toggle toggle)
        {
            return Rx.Create<bool>(observer =>
            {
                observer.OnNext(toggle.isOn);
                UnityAction<bool> listener = observer.OnNext;
                toggle.onValueChanged.AddListener(listener);
                return System.Reactive.Disposables.Disposable.Create(() => toggle.onValueChanged.RemoveListener(listener));
            });
        }

        public static IDisposable SubscribeToText(this IObservable<string> source, Text text)
        {
            return System.ObservableExtensions.Subscribe(source, x => text.text = x);
        }
    }
}
