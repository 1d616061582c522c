// Stand-in for Unity's script messages: methods such as Awake or Update found by name and called by reflection.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        private static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> _methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        /// <summary>
        /// Calls the method of that name (any visibility, on the type or a base) with no argument or
        /// with the value. Returns whether the target has it. An exception it throws is logged as an
        /// error, as Unity does, and does not reach the caller.
        /// </summary>
        internal static bool Send(object target, string name, object value)
        {
            MethodInfo method = Find(target.GetType(), name);
            if (method == null)
            {
                return false;
            }
            try
            {
                method.Invoke(target, method.GetParameters().Length == 0 ? null : new object[] { value });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException.ToString());
            }
            return true;
        }

        private static MethodInfo Find(Type type, string name)
        {
            KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
            MethodInfo method;
            if (_methods.TryGetValue(key, out method))
            {
                return method;
            }
            for (Type t = type; t != null && method == null; t = t.BaseType)
            {
                foreach (MethodInfo candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (candidate.Name == name && candidate.GetParameters().Length <= 1 && !candidate.IsGenericMethodDefinition)
                    {
                        method = candidate;
                        break;
                    }
                }
            }
            _methods[key] = method;
            return method;
        }
    }
}
