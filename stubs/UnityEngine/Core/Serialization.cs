// Part of the engine stand-in: what Unity's serializer does to scripts' fields. A new component gets its serialized
// fields as Unity leaves them (strings "", arrays and lists empty, [Serializable] classes a new instance), and
// Instantiate copies the serialized fields of a whole hierarchy, pointing references inside it at the clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Serialization
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        const int MaxDepth = 7;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly engineAssembly = typeof(Object).Assembly;

        // Engine bookkeeping lives in these classes; the cloner copies what matters of it by hand.
        static bool IsEngineBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
                || t == typeof(MonoBehaviour) || t == typeof(Transform);
        }

        // The fields Unity would serialize: public or [SerializeField], not static, readonly or [NonSerialized].
        // The engine's own components keep their state in private fields, so all of theirs count.
        static FieldInfo[] SerializedFields(Type type)
        {
            FieldInfo[] result;
            if (fieldCache.TryGetValue(type, out result))
                return result;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object) && !IsEngineBase(t); t = t.BaseType)
            {
                foreach (var f in t.GetFields(Flags))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
                        continue;
                    bool engineOwn = t.Assembly == engineAssembly;
                    if (!engineOwn && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)
                        continue;
                    if (!engineOwn && !IsSerializable(f.FieldType))
                        continue;
                    list.Add(f);
                }
            }
            result = list.ToArray();
            fieldCache[type] = result;
            return result;
        }

        static bool IsPlainClass(Type t)
        {
            if (t.IsInterface || t.IsAbstract || typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t))
                return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System"))
                return false;
            return t.IsSerializable || t.Assembly == engineAssembly;
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
                return true;
            // Nested collections, such as an array of lists or a list of arrays, pass this check,
            // though Unity does not serialize nested arrays or lists.
            if (t.IsArray)
                return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return IsSerializable(t.GetGenericArguments()[0]);
            if (t.IsValueType)
                return (t.Namespace == null || !t.Namespace.StartsWith("System")) && (t.IsSerializable || t.Assembly == engineAssembly);
            return IsPlainClass(t);
        }

        internal static void FillDefaults(object target)
        {
            FillDefaults(target, 0);
        }

        static void FillDefaults(object target, int depth)
        {
            foreach (var f in SerializedFields(target.GetType()))
            {
                if (f.DeclaringType.Assembly == engineAssembly)
                    continue;
                var value = f.GetValue(target);
                var filled = DefaultFor(f.FieldType, value, depth);
                if (!ReferenceEquals(filled, value) || f.FieldType.IsValueType)
                    f.SetValue(target, filled);
            }
        }

        static object DefaultFor(Type t, object value, int depth)
        {
            if (t == typeof(string))
                return value ?? "";
            if (t.IsArray)
                return value ?? Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return value ?? Activator.CreateInstance(t);
            if (depth >= MaxDepth)
                return value;
            if (t.IsValueType && !t.IsPrimitive && !t.IsEnum && t.Assembly != engineAssembly && IsSerializable(t))
            {
                FillDefaults(value, depth + 1);
                return value;
            }
            if (!t.IsValueType && IsPlainClass(t) && t.GetConstructor(Type.EmptyTypes) != null)
            {
                if (value == null)
                {
                    value = Activator.CreateInstance(t);
                    if (t.Assembly != engineAssembly)
                        FillDefaults(value, depth + 1);
                }
                return value;
            }
            return value;
        }

        // Copies the serialized fields of `from` into `to`, references to objects of the cloned hierarchy remapped.
        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(from.GetType()))
                f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null)
                return null;
            var obj = value as Object;
            if (obj != null)
            {
                Object mapped;
                return map.TryGetValue(obj, out mapped) ? mapped : obj;
            }
            var del = value as Delegate;
            if (del != null)
                return CopyDelegate(del, map);
            var t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || depth > MaxDepth)
                return value;
            var array = value as Array;
            if (array != null)
            {
                var copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                var elementType = t.GetGenericArguments()[0];
                foreach (var item in (IList)value)
                {
                    var copied = CopyValue(item, map, depth + 1);
                    if (copied != null || !typeof(Delegate).IsAssignableFrom(elementType))
                        list.Add(copied);
                }
                return list;
            }
            if (t.IsValueType)
            {
                if (!IsSerializable(t))
                    return Activator.CreateInstance(t);
                object copy = Activator.CreateInstance(t);
                CopyFields(value, copy, map);
                return copy;
            }
            if (IsPlainClass(t) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                object copy = Activator.CreateInstance(t, true);
                CopyFields(value, copy, map);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
                return Activator.CreateInstance(t, value);
            return value;
        }

        // A listener on an object is kept (pointed at the clone when its object was cloned), as a listener set in the
        // editor is; one on anything else was added at run time and is not copied.
        static Delegate CopyDelegate(Delegate del, Dictionary<Object, Object> map)
        {
            Delegate result = null;
            foreach (var single in del.GetInvocationList())
            {
                var target = single.Target as Object;
                if (target == null)
                    continue;
                Object mapped;
                var copied = map.TryGetValue(target, out mapped)
                    ? Delegate.CreateDelegate(single.GetType(), mapped, single.Method)
                    : single;
                result = Delegate.Combine(result, copied);
            }
            return result;
        }
    }
}
