// Stand-in of UniRx's ReactiveCollection<T> (namespace UniRx): a Collection<T> that tells
// ObserveCountChanged's subscribers the new count after each add, remove or clear.
using System;
using System.Collections.ObjectModel;
using System.Reactive.Subjects;

namespace UniRx
{
    public class ReactiveCollection<T> : Collection<T>
    {
        Subject<int> _countChanged;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (_countChanged != null) _countChanged.OnNext(Count);
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            if (_countChanged != null) _countChanged.OnNext(Count);
        }

        protected override void ClearItems()
        {
            int before = Count;
            base.ClearItems();
            if (before > 0 && _countChanged != null) _countChanged.OnNext(Count);
        }

        /// <summary>Later changes of Count only; the current count is not sent on subscribe.</summary>
        public IObservable<int> ObserveCountChanged()
        {
            return _countChanged ?? (_countChanged = new Subject<int>());
        }
    }
}
