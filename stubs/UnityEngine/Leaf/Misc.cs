// Stand-in for Unity's Animator, constraints, 2D physics queries, LayerMask, pools and Localization (headless).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, bool> _bools = new();
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name) h = (h ^ c) * 16777619;
            return (int)h;
        }
        /// <summary>
        /// SetBool and SetTrigger only record values that nothing here reads back, and a trigger
        /// stays true instead of being used up by a transition as in Unity's Animator; no state
        /// machine runs.
        /// </summary>
        public void SetBool(int id, bool value) => _bools[id] = value;
        public void SetTrigger(int id) => _bools[id] = true;
    }

    [Serializable]
    public struct LayerMask
    {
        public int value { get; set; }
        public static implicit operator int(LayerMask mask) => mask.value;
    }

    public class Collider2D : Behaviour { }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public float distance { get; set; }
    }

    public static class Physics2D
    {
        // The game has no colliders: every ray misses.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = -5) => default;
    }
}

namespace UnityEngine.Animations
{
    [Flags] public enum Axis { X = 1, Y = 2, Z = 4 }

    public struct ConstraintSource
    {
        public Transform sourceTransform { get; set; }
        public float weight { get; set; }
    }

    // Follows its sources' weighted position on the chosen axes, each Update.
    public class PositionConstraint : MonoBehaviour
    {
        private readonly List<ConstraintSource> _sources = new();
        public bool constraintActive { get; set; }
        public Axis translationAxis { get; set; } = Axis.X | Axis.Y | Axis.Z;
        public int sourceCount => _sources.Count;
        public int AddSource(ConstraintSource source) { _sources.Add(source); return _sources.Count - 1; }
        public void RemoveSource(int index) => _sources.RemoveAt(index);

        private void Update()
        {
            float total = 0;
            Vector3 sum = Vector3.zero;
            foreach (var s in _sources)
                if (s.sourceTransform != null) { sum += s.sourceTransform.position * s.weight; total += s.weight; }
            if (!constraintActive || total <= 0) return;
            Vector3 target = sum / total, p = transform.position;
            transform.position = new Vector3(
                (translationAxis & Axis.X) != 0 ? target.x : p.x,
                (translationAxis & Axis.Y) != 0 ? target.y : p.y,
                (translationAxis & Axis.Z) != 0 ? target.z : p.z);
        }
    }
}

namespace UnityEngine.Pool
{
    public interface IObjectPool<T> where T : class
    {
        T Get();
        void Release(T element);
    }

    public class ObjectPool<T> : IObjectPool<T> where T : class
    {
        private readonly Stack<T> _stack;
        private readonly Func<T> _create;
        private readonly Action<T> _onGet, _onRelease, _onDestroy;
        private readonly bool _collectionCheck;
        private readonly int _maxSize;

        /// <summary>
        /// A null createFunc or a maxSize below 1 is accepted here, unlike Unity's ObjectPool,
        /// which throws an argument exception for either.
        /// </summary>
        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null, Action<T> actionOnDestroy = null,
            bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            _stack = new Stack<T>(defaultCapacity);
            _create = createFunc; _onGet = actionOnGet; _onRelease = actionOnRelease; _onDestroy = actionOnDestroy;
            _collectionCheck = collectionCheck; _maxSize = maxSize;
        }

        public T Get()
        {
            T element = _stack.Count == 0 ? _create() : _stack.Pop();
            _onGet?.Invoke(element);
            return element;
        }

        public void Release(T element)
        {
            if (_collectionCheck && _stack.Contains(element)) throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            _onRelease?.Invoke(element);
            if (_stack.Count < _maxSize) _stack.Push(element);
            else _onDestroy?.Invoke(element);
        }
    }

    public static class CollectionPool<TCollection, TItem> where TCollection : class, ICollection<TItem>, new()
    {
        private static readonly ObjectPool<TCollection> _pool = new(() => new TCollection(), null, c => c.Clear());
        public static TCollection Get() => _pool.Get();
        public static void Release(TCollection toRelease) => _pool.Release(toRelease);
    }
}

namespace UnityEngine.Localization
{
    // Data shape: {"text": "Day {0}"}: the string in every locale.
    [Serializable]
    public class LocalizedString
    {
        private string text = "";
        public LocalizedString() { }
        /// <summary>
        /// The entry reference becomes the text itself and the table reference is ignored, unlike
        /// Unity, which looks the entry up in that string table for the current locale.
        /// </summary>
        public LocalizedString(string tableReference, string entryReference) => text = entryReference;
        public IList<object> Arguments { get; set; }
        public string GetLocalizedString(params object[] arguments)
        {
            IList<object> args = arguments != null && arguments.Length > 0 ? arguments : Arguments;
            return args != null && args.Count > 0 ? string.Format(text, new List<object>(args).ToArray()) : text;
        }
    }
}

namespace UnityEngine.Localization.Components
{
    public class LocalizeStringEvent : MonoBehaviour
    {
        [Serializable] public class UnityEventString : UnityEvent<string> { }
        public LocalizedString StringReference { get; set; } = new();
        public UnityEventString OnUpdateString { get; set; } = new();
        public void RefreshString() => OnUpdateString.Invoke(StringReference.GetLocalizedString());
        private void OnEnable() => RefreshString();
    }
}
