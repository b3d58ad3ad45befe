// Stand-in for UnityEngine.Events: UnityEvent with persistent listeners (from layouts, copied by Instantiate) and
// runtime listeners (AddListener, not copied).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>A listener set in a layout: target's method by name, with a fixed argument or none.</summary>
    public sealed class PersistentCall
    {
        public Object target;
        public string methodName;
        public bool hasArgument;
        public object argument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<PersistentCall> persistentCalls = new List<PersistentCall>();

        internal void AddPersistent(PersistentCall call) => persistentCalls.Add(call);

        /// <summary>Runs the persistent listeners; a dynamic one (no argument, method taking the event's type) gets the value.</summary>
        protected void InvokePersistent(Type valueType, object value)
        {
            foreach (var call in persistentCalls.ToArray())
            {
                if (!call.target) continue;
                var m = FindMethod(call.target.GetType(), call.methodName, call.hasArgument, valueType);
                if (m == null) throw new MissingMethodException(call.target.GetType().Name, call.methodName);
                object[] args = m.GetParameters().Length == 0 ? null
                    : new[] { call.hasArgument ? call.argument : value };
                try { m.Invoke(call.target, args); }
                catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
        }

        // With an argument: the one-parameter method. Without: one taking the event's value (dynamic), else none.
        static MethodInfo FindMethod(Type type, string name, bool hasArgument, Type dynamicType)
        {
            MethodInfo none = null, one = null;
            for (var t = type; t != null; t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name) continue;
                    var ps = m.GetParameters();
                    if (ps.Length == 1 && !hasArgument && dynamicType != null && ps[0].ParameterType == dynamicType) return m;
                    if (ps.Length == 0) none ??= m;
                    else if (ps.Length == 1) one ??= m;
                }
            return hasArgument ? one : none ?? one;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        /// <summary>Removes the runtime listeners; the persistent ones stay, as in the engine.</summary>
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke()
        {
            InvokePersistent(null, null);
            foreach (var c in calls.ToArray()) c();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke(T0 arg0)
        {
            InvokePersistent(typeof(T0), arg0);
            foreach (var c in calls.ToArray()) c(arg0);
        }
    }
}
