// Stand-in for the engine's message dispatch: finds a message method (Awake, Update, OnEnable...) by name on a
// behaviour's class or its bases, private ones too, and calls it; an exception is logged and play goes on.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Cache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int argCount)
        {
            if (s_Cache.TryGetValue((type, name, argCount), out MethodInfo found)) return found;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour)
                 && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == argCount) { found = m; break; }
            return s_Cache[(type, name, argCount)] = found;
        }

        internal static object Call(object target, MethodInfo method, params object[] args)
        {
            try { return method.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return null;
        }

        internal static object Send(object target, string name)
        {
            MethodInfo m = Find(target.GetType(), name, 0);
            return m == null ? null : Call(target, m);
        }

        internal static void Send(object target, string name, object arg)
        {
            MethodInfo m = Find(target.GetType(), name, 1);
            if (m != null && m.GetParameters()[0].ParameterType == arg.GetType()) Call(target, m, arg);
        }
    }
}
