// Stand-in of UnityEngine.Component, Behaviour and MonoBehaviour: the component side of the
// hierarchy, coroutines and Invoke, driven by the stand-in's frame loop (UnityEngine.StandIn.Player).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// A component reaches the hierarchy through the GameObject it is attached to, and name and tag
    /// pass through to that object. A MonoBehaviour keeps its own list of running coroutines, runs
    /// each one's first step inside StartCoroutine and drops it from the list if it is already
    /// done. Invoke calls and enabled changes are handed to Player.
    /// </summary>
    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject { get { return _gameObject; } }
        public Transform transform { get { return _gameObject == null ? null : _gameObject.transform; } }

        public override string name
        {
            get { return _gameObject == null ? base.name : _gameObject.name; }
            set { if (_gameObject != null) _gameObject.name = value; else base.name = value; }
        }

        public string tag
        {
            get { return _gameObject.tag; }
            set { _gameObject.tag = value; }
        }

        public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return _gameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return _gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return _gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return _gameObject.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return _gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return _gameObject.GetComponentInParent<T>(); }
        public bool CompareTag(string tag) { return _gameObject.CompareTag(tag); }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb) Player.UpdateActiveState(mb);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return _enabled && _gameObject != null && _gameObject.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool enableCalled;
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (_gameObject == null || !_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            co.Step();
            if (co.done) coroutines.Remove(co);
            return co;
        }

        /// <summary>Starts the IEnumerator method of this name, as Unity does.</summary>
        public Coroutine StartCoroutine(string methodName)
        {
            // A name with no such method leaves m null and the Invoke call throws, unlike Unity,
            // which logs an error instead.
            var m = GetType().GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            var co = StartCoroutine((IEnumerator)m.Invoke(this, null));
            if (co != null) co.methodName = methodName;
            return co;
        }

        public void StopCoroutine(string methodName)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.methodName == methodName) StopCoroutine(co);
            }
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.done = true;
            coroutines.Remove(routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.root == routine) StopCoroutine(co);
            }
        }

        public void StopAllCoroutines()
        {
            foreach (var co in coroutines.ToArray()) co.done = true;
            coroutines.Clear();
        }

        public void Invoke(string methodName, float time) { Player.AddInvoke(this, methodName, time); }
        public void CancelInvoke() { Player.CancelInvoke(this, null); }
        public void CancelInvoke(string methodName) { Player.CancelInvoke(this, methodName); }
        public bool IsInvoking() { return Player.IsInvoking(this, null); }
        public bool IsInvoking(string methodName) { return Player.IsInvoking(this, methodName); }

        public static void print(object message) { Debug.Log(message); }
    }
}
