// Stand-in of UniRx's ReactiveProperty<T> (namespace UniRx): a value that tells its subscribers
// its current value when they subscribe and every new value after, skipping a set to the same
// value. Rx.NET's BehaviorSubject does the work.
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;

namespace UniRx
{
    public class ReactiveProperty<T> : IObservable<T>
    {
        readonly BehaviorSubject<T> _subject;

        public ReactiveProperty() : this(default(T)) { }

        public ReactiveProperty(T initialValue)
        {
            _subject = new BehaviorSubject<T>(initialValue);
        }

        public T Value
        {
            get { return _subject.Value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(_subject.Value, value)) return;
                _subject.OnNext(value);
            }
        }

        public IDisposable Subscribe(IObserver<T> observer) { return _subject.Subscribe(observer); }

        public override string ToString() { return Value == null ? "(null)" : Value.ToString(); }
    }
}
