// Stand-in for Unity's Component, Behaviour, MonoBehaviour and coroutines (headless), driven by EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject _go;
        internal bool _awoken;

        public GameObject gameObject => _go;
        public Transform transform => _go.transform;

        public T GetComponent<T>() => _go.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => _go.TryGetComponent(out component);
        public T GetComponentInChildren<T>(bool includeInactive = false) => _go.GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;
        internal bool _onEnabled;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (_go == null || !_go._inScene || !_go.activeInHierarchy) return;
                if (value) GameObject.Wake(this);
                else if (_onEnabled)
                {
                    _onEnabled = false;
                    Messages.Send(this, "OnDisable");
                }
            }
        }

        public bool isActiveAndEnabled => _enabled && _go != null && _go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _started;
        internal int _order;
        internal long _seq;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!_go._inScene || !_go.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!", this);
                return null;
            }
            var co = new Coroutine(this);
            co._stack.Push(routine);
            EngineLoop.AddCoroutine(co);
            co.Advance();
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine._done = true;
        }

        public void StopAllCoroutines() => EngineLoop.StopCoroutines(this);
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds) => _seconds = seconds;
    }

    // Runs to its first yield at StartCoroutine; resumed by EngineLoop after Update. Nested enumerators run in place.
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour _owner;
        internal readonly Stack<IEnumerator> _stack = new();
        internal bool _done;
        private object _wait;
        private int _frame;
        private double _until;

        internal Coroutine(MonoBehaviour owner) => _owner = owner;

        /// <summary>
        /// Any yield other than WaitForSeconds or a Coroutine, WaitForEndOfFrame included, resumes
        /// on the next frame after Update. Unity instead resumes WaitForEndOfFrame at the end of
        /// the same frame.
        /// </summary>
        internal bool Ready => Time.frameCount > _frame && _wait switch
        {
            WaitForSeconds => Time._time >= _until - 1e-6,
            Coroutine c => c._done,
            _ => true
        };

        internal void Advance()
        {
            while (!_done)
            {
                IEnumerator top = _stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, _owner);
                    _done = true;
                    return;
                }
                if (_done) return;
                if (!more)
                {
                    _stack.Pop();
                    if (_stack.Count == 0) _done = true;
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    _stack.Push(nested);
                    continue;
                }
                _wait = top.Current;
                _frame = Time.frameCount;
                _until = _wait is WaitForSeconds w ? Time._time + w._seconds : 0;
                return;
            }
        }
    }
}
