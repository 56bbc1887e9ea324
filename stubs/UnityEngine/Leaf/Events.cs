// Stand-in for Unity's UnityEvent (headless): persistent calls from data, invoked by reflection, then runtime listeners.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // Data shape, in "persistentCalls": {"target": <object or component ref>, "method": "Name"}.
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string method;

        internal void Invoke(Type dynamicType, object dynamicValue)
        {
            if (target == null || string.IsNullOrEmpty(method)) return;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                foreach (var m in type.GetMethods(flags | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != method) continue;
                    var ps = m.GetParameters();
                    // Only a parameterless method for UnityEvent, or a one-parameter method
                    // accepting the dynamic argument for UnityEvent<T0>, can match; in Unity a
                    // persistent call can also pass a fixed argument stored in data, or call a
                    // parameterless method from a UnityEvent<T0>.
                    if (ps.Length == 0 && dynamicType == null) { m.Invoke(target, null); return; }
                    if (ps.Length == 1 && dynamicType != null && ps[0].ParameterType.IsAssignableFrom(dynamicType)) { m.Invoke(target, new[] { dynamicValue }); return; }
                }
            }
            Debug.LogError($"UnityEvent: no method {method} on {target.GetType().Name}");
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        private List<PersistentCall> persistentCalls = new();
        private protected readonly List<Delegate> _listeners = new();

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
        public void Invoke() => Call(null, null, l => ((UnityAction)l)());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => _listeners.Add(call);
        public void Invoke(T0 arg0) => Call(typeof(T0), arg0, l => ((UnityAction<T0>)l)(arg0));
    }
}
