// Stand-in for Unity's GameObject (headless): components, activation messages, hierarchy copy for Instantiate.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> Scene = new();
        internal readonly List<Component> _components = new();
        internal bool _activeSelf = true;
        internal bool _inScene;
        private readonly Transform _transform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            _transform = new Transform();
            Attach(_transform);
            if (inScene) { _inScene = true; Scene.Add(this); }
        }

        public Transform transform => _transform;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (_transform._parent == null || _transform._parent._go.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            if (_inScene && was != activeInHierarchy)
            {
                if (value) Activate(); else Deactivate();
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            // Only RequireComponent is read here; Unity also refuses a second component whose type
            // carries DisallowMultipleComponent, a check this stub does not make.
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type req in r.Types)
                    if (GetComponent(req) == null) AddComponent(req);
            var c = AttachNew(type);
            if (type.Assembly != typeof(Object).Assembly) Serializer.FillAll(c, 0);
            if (_inScene && activeInHierarchy) Wake(c);
            return c;
        }

        internal Component AttachNew(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            return c;
        }

        private void Attach(Component c)
        {
            c._go = this;
            _components.Add(c);
            if (_inScene && c is MonoBehaviour mb) EngineLoop.Register(mb);
        }

        public T GetComponent<T>()
        {
            foreach (var c in _components) if (c is T t) return t;
            return default;
        }

        public Component GetComponent(Type type) => _components.FirstOrDefault(type.IsInstanceOfType);

        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }

        private void Collect<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            list.AddRange(_components.OfType<T>());
            foreach (var child in _transform._children) child._go.Collect(list, includeInactive);
        }

        // Awake (once) then OnEnable, component by component, down the active hierarchy.
        internal void Activate()
        {
            foreach (var c in _components.ToArray())
            {
                if (!activeInHierarchy) return;
                Wake(c);
            }
            foreach (var child in _transform._children.ToArray())
                if (child._go._activeSelf && !child._go._destroyed) child._go.Activate();
        }

        internal static void Wake(Component c)
        {
            if (c._destroyed) return;
            if (!c._awoken)
            {
                c._awoken = true;
                Messages.Send(c, "Awake");
            }
            if (c is Behaviour b && b._enabled && !b._onEnabled && !c._destroyed && c._go.activeInHierarchy)
            {
                b._onEnabled = true;
                Messages.Send(c, "OnEnable");
            }
        }

        internal void Deactivate()
        {
            foreach (var c in _components.ToArray()) Sleep(c);
            foreach (var child in _transform._children.ToArray())
                if (child._go._activeSelf) child._go.Deactivate();
        }

        private static void Sleep(Component c)
        {
            if (c is MonoBehaviour mb) mb.StopAllCoroutines();
            if (c is Behaviour b && b._onEnabled)
            {
                b._onEnabled = false;
                Messages.Send(c, "OnDisable");
            }
        }

        internal void RemoveComponent(Component c)
        {
            Sleep(c);
            if (c._awoken && _inScene) Messages.Send(c, "OnDestroy");
            c._destroyed = true;
            _components.Remove(c);
        }

        internal void DestroyTree()
        {
            if (_inScene && activeInHierarchy) Deactivate();
            _transform._parent?._children.Remove(_transform);
            _transform._parent = null;
            Kill();
        }

        private void Kill()
        {
            foreach (var c in _components.ToArray())
            {
                if (c is Transform) continue;
                if (c._awoken && _inScene) Messages.Send(c, "OnDestroy");
                c._destroyed = true;
            }
            foreach (var child in _transform._children.ToArray()) child._go.Kill();
            _transform._destroyed = _destroyed = true;
            if (_inScene) Scene.Remove(this);
        }

        internal static Object FindByInstanceId(int id) =>
            Scene.SelectMany(g => g._components.Cast<Object>().Prepend(g)).FirstOrDefault(o => o.GetInstanceID() == id);

        // Instantiate: copy the tree outside the scene, copy fields with references remapped, then enter the scene.
        internal static GameObject CloneTree(GameObject original, Transform parent, bool worldSpace, Dictionary<Object, Object> map)
        {
            map ??= new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var root = Copy(original, map);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component c && c is not Transform) Serializer.Copy(c, (Component)pair.Value, map);
            root.name = original.name + "(Clone)";
            Transform t = root._transform, o = original._transform;
            if (parent == null || worldSpace)
            {
                t.localPosition = o.position;
                t.localRotation = o.rotation;
                t.localScale = o.LossyScale();
            }
            if (parent != null) t.SetParent(parent, worldSpace);
            root.EnterScene();
            if (root.activeInHierarchy) root.Activate();
            return root;
        }

        private static GameObject Copy(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, false) { _activeSelf = src._activeSelf, hideFlags = src.hideFlags };
            map[src] = go;
            map[src._transform] = go._transform;
            go._transform.localPosition = src._transform.localPosition;
            go._transform.localRotation = src._transform.localRotation;
            go._transform.localScale = src._transform.localScale;
            foreach (var c in src._components)
            {
                if (c is Transform) continue;
                var copy = go.AttachNew(c.GetType());
                if (c is Behaviour b) ((Behaviour)copy)._enabled = b._enabled;
                map[c] = copy;
            }
            foreach (var child in src._transform._children)
                Copy(child._go, map)._transform.SetParent(go._transform, false);
            return go;
        }

        private void EnterScene()
        {
            _inScene = true;
            Scene.Add(this);
            foreach (var c in _components) if (c is MonoBehaviour mb) EngineLoop.Register(mb);
            foreach (var child in _transform._children) child._go.EnterScene();
        }
    }
}
