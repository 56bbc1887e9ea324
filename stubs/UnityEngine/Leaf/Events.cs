// Stand-in for Unity's UnityEvent (headless): persistent calls from data, invoked by reflection, then runtime listeners.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // Data shape, in "persistentCalls": {"target": <object or component ref>, "method": "Name", "argument": "optional static bool/int/float/string"}.
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string method;
        public string argument;

        internal void Invoke(Type dynamicType, object dynamicValue)
        {
            if (target == null || string.IsNullOrEmpty(method)) return;
            bool useStatic = !string.IsNullOrEmpty(argument);
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                foreach (var m in type.GetMethods(flags | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != method) continue;
                    var ps = m.GetParameters();
                    if (ps.Length == 0 && !useStatic && dynamicType == null) { m.Invoke(target, null); return; }
                    if (ps.Length != 1) continue;
                    Type p = ps[0].ParameterType;
                    if (useStatic && (p == typeof(string) || p == typeof(bool) || p == typeof(int) || p == typeof(float)))
                    {
                        m.Invoke(target, new[] { Convert.ChangeType(argument, p, CultureInfo.InvariantCulture) });
                        return;
                    }
                    if (!useStatic && dynamicType != null && p.IsAssignableFrom(dynamicType)) { m.Invoke(target, new[] { dynamicValue }); return; }
                }
            }
            if (dynamicType != null && !useStatic) { Invoke(null, null); return; }
            Debug.LogError($"UnityEvent: no method {method} on {target.GetType().Name}");
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        private List<PersistentCall> persistentCalls = new();
        private protected readonly List<Delegate> _listeners = new();

        public int GetPersistentEventCount() => persistentCalls.Count;
        public void RemoveAllListeners() => _listeners.Clear();

        private protected void Call(Type dynamicType, object value, Action<Delegate> call)
        {
            foreach (var persistent in persistentCalls.ToArray()) persistent.Invoke(dynamicType, value);
            foreach (var listener in _listeners.ToArray()) call(listener);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void RemoveListener(UnityAction call) => _listeners.Remove(call);
        public void Invoke() => Call(null, null, l => ((UnityAction)l)());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => _listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => _listeners.Remove(call);
        public void Invoke(T0 arg0) => Call(typeof(T0), arg0, l => ((UnityAction<T0>)l)(arg0));
    }
}
