// Stand-in of Unity's coroutine types: Coroutine (nested IEnumerators run as one routine),
// YieldInstruction, WaitForSeconds on scaled time, WaitWhile, WaitUntil, CustomYieldInstruction
// and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;
        public WaitWhile(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting { get { return _predicate(); } }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting { get { return !_predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        public bool isDone { get { return done; } }
        /// <summary>
        /// Progress is only ever 0 or 1 in this stub, whereas Unity's progress climbs through
        /// values in between while the operation is still running.
        /// </summary>
        public float progress { get { return done ? 1f : 0f; } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        Func<bool> _waiting;
        /// <summary>The load that the routine waits for, if it waits for one.</summary>
        internal AsyncOperation waitingFor;
        internal bool done;
        internal string methodName;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            _stack.Push(routine);
        }

        internal bool ready { get { return !done && (_waiting == null || !_waiting()); } }

        /// <summary>Runs the routine up to its next yield that has to wait.</summary>
        internal void Step()
        {
            _waiting = null;
            waitingFor = null;
            while (!done)
            {
                var top = _stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                    return;
                }
                if (done) return;
                if (!moved)
                {
                    _stack.Pop();
                    if (_stack.Count == 0) { done = true; return; }
                    continue;
                }
                var current = top.Current;
                if (current == null)
                {
                    _waiting = NextFrame();
                    return;
                }
                if (current is WaitForSeconds wait)
                {
                    float until = Time.time + wait.seconds;
                    _waiting = () => Time.time < until;
                    return;
                }
                if (current is Coroutine other)
                {
                    if (other.done) continue;
                    _waiting = () => !other.done;
                    return;
                }
                if (current is AsyncOperation op)
                {
                    if (op.isDone) continue;
                    _waiting = () => !op.isDone;
                    waitingFor = op;
                    return;
                }
                if (current is CustomYieldInstruction custom)
                {
                    if (!custom.keepWaiting) continue;
                    _waiting = () => custom.keepWaiting;
                    return;
                }
                if (current is IEnumerator nested)
                {
                    _stack.Push(nested);
                    continue;
                }
                _waiting = NextFrame();
                return;
            }
        }

        static Func<bool> NextFrame()
        {
            int frame = Time.frameCount;
            return () => Time.frameCount == frame;
        }
    }
}
