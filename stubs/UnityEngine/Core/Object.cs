// Stand-in for Unity's Object and ScriptableObject (headless): identity, destroyed == null, Instantiate, Destroy, message dispatch.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        HideInHierarchy = 1, HideInInspector = 2, DontSave = 52
    }

    public class Object
    {
        private static int _nextId;
        private readonly int _instanceId = ++_nextId;
        private string _name;
        internal bool _destroyed;
        internal string _assetPath;

        public string name
        {
            get => this is Component c && c._go != null ? c._go.name : _name;
            set { if (this is Component c && c._go != null) c._go.name = value; else _name = value; }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => _instanceId;

        public override string ToString() => $"{name} ({GetType().FullName})";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && _destroyed;
        public override int GetHashCode() => _instanceId;

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o._destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, true);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object => (T)Clone(original, parent, instantiateInWorldSpace);

        private static Object Clone(Object original, Transform parent, bool worldSpace)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return GameObject.CloneTree(go, parent, worldSpace, null);
            if (original is Component c)
            {
                var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
                GameObject.CloneTree(c._go, parent, worldSpace, map);
                return map[c];
            }
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            copy.name = original.name + "(Clone)";
            Serializer.Copy(original, copy, null);
            if (copy is ScriptableObject so) so.Created();
            return copy;
        }

        public static void Destroy(Object obj)
        {
            if (obj) EngineLoop.QueueDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj) DestroyNow(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (IsNull(obj)) return;
            switch (obj)
            {
                case GameObject g: g.DestroyTree(); break;
                // Destroying a Transform does nothing here; Unity also keeps it but logs an error.
                case Transform: break;
                case Component c: c._go.RemoveComponent(c); break;
                default:
                    if (obj is ScriptableObject) { Messages.Send(obj, "OnDisable"); Messages.Send(obj, "OnDestroy"); }
                    obj._destroyed = true;
                    break;
            }
        }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.Scene.Where(g => !g._destroyed && g.activeInHierarchy)
                .SelectMany(g => g._components.Cast<Object>().Prepend(g)).OfType<T>().ToArray();

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var so = (T)Activator.CreateInstance(typeof(T), true);
            so.name = "";
            Serializer.FillAll(so, 0);
            so.Created();
            return so;
        }

        internal void Created()
        {
            Messages.Send(this, "Awake");
            Messages.Send(this, "OnEnable");
        }
    }

    // Unity's messages (Awake, Update...) found by name, private ones and those of base classes too.
    internal static class Messages
    {
        private static readonly ConcurrentDictionary<(Type, string), MethodInfo> _cache = new();

        internal static MethodInfo Find(Type type, string name) => _cache.GetOrAdd((type, name), static k =>
        {
            for (Type t = k.Item1; t != null; t = t.BaseType)
            {
                // Only parameterless methods match, so a message Unity sends with an argument,
                // such as OnApplicationPause(bool), is never sent through this lookup.
                var m = t.GetMethod(k.Item2, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        });

        internal static object Send(Object target, string name)
        {
            var m = Find(target.GetType(), name);
            if (m == null) return null;
            try
            {
                return m.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException, target);
                return null;
            }
        }
    }
}
