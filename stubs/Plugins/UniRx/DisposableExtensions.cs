// Stand-in of UniRx's AddTo (namespace UniRx): ties a subscription to a game object, which
// disposes it when the object is destroyed.
using System;
using UnityEngine;
using UniRx.Triggers;

namespace UniRx
{
    public static class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, Component gameObjectComponent) where T : IDisposable
        {
            if (gameObjectComponent == null)
            {
                disposable.Dispose();
                return disposable;
            }
            var trigger = gameObjectComponent.GetComponent<ObservableDestroyTrigger>();
            if (trigger == null) trigger = gameObjectComponent.gameObject.AddComponent<ObservableDestroyTrigger>();
            trigger.AddDisposableOnDestroy(disposable);
            return disposable;
        }
    }
}
