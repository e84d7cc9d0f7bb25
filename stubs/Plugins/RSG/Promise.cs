// Stand-in of the RSG Promise library in its early form (namespace RSG.Utils): Promise<T> with
// Resolve, Reject, Then (a step that returns the next promise), Done and Catch; Done and Catch
// return the promise, so `.Done(..).Catch(..)` chains. Handlers run on the thread that settles it.
using System;
using System.Collections.Generic;

namespace RSG.Utils
{
    public interface IPromise<T>
    {
        IPromise<TConvertedT> Then<TConvertedT>(Func<T, IPromise<TConvertedT>> onResolved);
        IPromise<T> Done(Action<T> onResolved);
        IPromise<T> Catch(Action<Exception> onRejected);
    }

    public class Promise<T> : IPromise<T>
    {
        enum State { Pending, Resolved, Rejected }

        State _state = State.Pending;
        T _value;
        Exception _error;
        List<Action<T>> _resolveHandlers = new List<Action<T>>();
        List<Action<Exception>> _rejectHandlers = new List<Action<Exception>>();

        public void Resolve(T value)
        {
            if (_state != State.Pending) throw new InvalidOperationException("Attempt to resolve a promise that is already " + _state);
            _state = State.Resolved;
            _value = value;
            var handlers = _resolveHandlers;
            _resolveHandlers = null;
            _rejectHandlers = null;
            foreach (var handler in handlers) handler(value);
        }

        public void Reject(Exception ex)
        {
            if (_state != State.Pending) throw new InvalidOperationException("Attempt to reject a promise that is already " + _state);
            _state = State.Rejected;
            _error = ex;
            var handlers = _rejectHandlers;
            _resolveHandlers = null;
            _rejectHandlers = null;
            foreach (var handler in handlers) handler(ex);
        }

        void OnSettled(Action<T> onResolved, Action<Exception> onRejected)
        {
            switch (_state)
            {
                case State.Pending:
                    _resolveHandlers.Add(onResolved);
                    _rejectHandlers.Add(onRejected);
                    break;
                case State.Resolved:
                    onResolved(_value);
                    break;
                case State.Rejected:
                    onRejected(_error);
                    break;
            }
        }

        /// <summary>Runs onResolved with the value and follows the promise it returns; a rejection
        /// (or an exception thrown by onResolved) passes on down the chain.</summary>
        public IPromise<TConvertedT> Then<TConvertedT>(Func<T, IPromise<TConvertedT>> onResolved)
        {
            var next = new Promise<TConvertedT>();
            OnSettled(value =>
            {
                IPromise<TConvertedT> step;
                try
                {
                    step = onResolved(value);
                }
                catch (Exception ex)
                {
                    next.Reject(ex);
                    return;
                }
                step.Done(next.Resolve).Catch(next.Reject);
            }, next.Reject);
            return next;
        }

        public IPromise<T> Done(Action<T> onResolved)
        {
            OnSettled(onResolved, ex => { });
            return this;
        }

        public IPromise<T> Catch(Action<Exception> onRejected)
        {
            OnSettled(value => { }, onRejected);
            return this;
        }
    }
}
