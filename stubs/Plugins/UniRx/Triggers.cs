// Stand-in of UniRx.Triggers (namespace UniRx.Triggers): UpdateAsObservable, whose trigger
// component on the object sends each of its Updates on the frame loop (so nothing while the
// object is inactive) and completes when the object is destroyed; and the destroy trigger
// behind AddTo.
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Subjects;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx.Triggers
{
    public static class ObservableTriggerExtensions
    {
        public static IObservable<Unit> UpdateAsObservable(this Component component)
        {
            if (component == null || component.gameObject == null) return Rx.Empty<Unit>();
            var trigger = component.GetComponent<ObservableUpdateTrigger>();
            if (trigger == null) trigger = component.gameObject.AddComponent<ObservableUpdateTrigger>();
            return trigger.UpdateAsObservable();
        }
    }

    sealed class ObservableUpdateTrigger : MonoBehaviour
    {
        Subject<Unit> _update;

        void Update()
        {
            if (_update != null) _update.OnNext(Unit.Default);
        }

        void OnDestroy()
        {
            if (_update != null) _update.OnCompleted();
        }

        internal IObservable<Unit> UpdateAsObservable()
        {
            return _update ?? (_update = new Subject<Unit>());
        }
    }

    sealed class ObservableDestroyTrigger : MonoBehaviour
    {
        readonly List<IDisposable> _disposables = new List<IDisposable>();
        bool _destroyed;

        void OnDestroy()
        {
            _destroyed = true;
            foreach (var d in _disposables.ToArray()) d.Dispose();
            _disposables.Clear();
        }

        internal void AddDisposableOnDestroy(IDisposable disposable)
        {
            if (_destroyed) disposable.Dispose();
            else _disposables.Add(disposable);
        }
    }
}
