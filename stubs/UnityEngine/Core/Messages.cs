// Part of the engine stand-in: finds and calls a script's message methods (Awake, Update, ...) by name, as Unity does:
// on the most-derived type first, whatever their accessibility.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo[]> cache = new Dictionary<KeyValuePair<Type, string>, MethodInfo[]>();

        // [0] takes no parameter, [1] takes one.
        static MethodInfo[] Find(Type type, string name)
        {
            var key = new KeyValuePair<Type, string>(type, name);
            MethodInfo[] found;
            if (cache.TryGetValue(key, out found))
                return found;
            found = new MethodInfo[2];
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(Flags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition)
                        continue;
                    int count = m.GetParameters().Length;
                    if (count < 2 && found[count] == null)
                        found[count] = m;
                }
                if (found[0] != null || found[1] != null)
                    break;
            }
            cache[key] = found;
            return found;
        }

        // Calls the named method; a coroutine method is started as a coroutine. Exceptions are logged, as Unity does.
        internal static bool Call(MonoBehaviour target, string name, object arg = null)
        {
            var found = Find(target.GetType(), name);
            MethodInfo m = found[1] != null && (arg != null || found[0] == null) ? found[1] : found[0];
            if (m == null)
                return false;
            try
            {
                object result = m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
                var routine = result as IEnumerator;
                if (routine != null)
                    target.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            catch (ArgumentException e)
            {
                Debug.LogException(e);
            }
            return true;
        }
    }
}
