// Stand-in for UnityEngine: the serializer's share of the work — field copies for Instantiate, empty defaults for new components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Serialization
    {
        const BindingFlags InstanceAll = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly Dictionary<Type, FieldInfo[]> copyFields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, FieldInfo[]> serializedFields = new Dictionary<Type, FieldInfo[]>();

        static bool IsCoreType(Type t) =>
            t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) ||
            t == typeof(MonoBehaviour) || t == typeof(Transform);

        // Every instance field below the engine's own bookkeeping classes.
        static FieldInfo[] CopyFieldsOf(Type type)
        {
            if (!copyFields.TryGetValue(type, out FieldInfo[] fields))
            {
                List<FieldInfo> list = new List<FieldInfo>();
                for (Type t = type; t != null && !IsCoreType(t); t = t.BaseType) list.AddRange(t.GetFields(InstanceAll));
                fields = list.ToArray();
                copyFields[type] = fields;
            }
            return fields;
        }

        /// <summary>
        /// Every instance field is copied here, private and [NonSerialized] ones included, whereas
        /// Unity's Instantiate carries over only serialized fields.
        /// </summary>
        internal static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in CopyFieldsOf(from.GetType()))
                f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static bool IsGameType(Type t) => t.Assembly == typeof(Serialization).Assembly && !(t.Namespace ?? "").StartsWith("UnityEngine");

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out object mapped) ? mapped : o;
            Type t = v.GetType();
            if (t.IsValueType || v is string || v is Delegate || v is Type) return v;
            // An object reached twice is copied once and stays shared in the clone here, whereas
            // Unity's serializer gives each field its own copy of a [Serializable] class.
            if (map.TryGetValue(v, out object done)) return done;
            if (v is Array a && t.GetArrayRank() == 1)
            {
                Array n = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = n;
                for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map), i);
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList n = (IList)Activator.CreateInstance(t);
                map[v] = n;
                foreach (object e in (IList)v) n.Add(CopyValue(e, map));
                return n;
            }
            if (IsGameType(t) && t.IsDefined(typeof(SerializableAttribute), false))
            {
                object n = RuntimeHelpers.GetUninitializedObject(t);
                map[v] = n;
                CopyFields(v, n, map);
                return n;
            }
            return v;
        }

        // ---- defaults of serialized fields ----

        static bool IsSerializableClass(Type t) =>
            t.IsClass && !t.IsAbstract && !t.IsGenericType && IsGameType(t) && t.IsDefined(typeof(SerializableAttribute), false) &&
            !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t);

        static bool IsSerializableElement(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) ||
            (t.IsValueType && (t.Namespace == "UnityEngine" || t.IsDefined(typeof(SerializableAttribute), false))) ||
            IsSerializableClass(t);

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static object NewDefault(Type t)
        {
            if (t.IsArray)
            {
                Type e = t.GetElementType();
                return t.GetArrayRank() == 1 && IsSerializableElement(e) ? Array.CreateInstance(e, 0) : null;
            }
            if (IsList(t)) return IsSerializableElement(t.GetGenericArguments()[0]) ? Activator.CreateInstance(t) : null;
            if (IsSerializableClass(t) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            return null;
        }

        // Public or [SerializeField], non-static, not [NonSerialized] fields whose type may get a default.
        static FieldInfo[] SerializedFieldsOf(Type type)
        {
            if (!serializedFields.TryGetValue(type, out FieldInfo[] fields))
            {
                List<FieldInfo> list = new List<FieldInfo>();
                for (Type t = type; t != null && !IsCoreType(t); t = t.BaseType)
                {
                    if (!IsGameType(t)) continue;
                    foreach (FieldInfo f in t.GetFields(InstanceAll))
                    {
                        if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                        Type ft = f.FieldType;
                        if (ft.IsArray || IsList(ft) || IsSerializableClass(ft)) list.Add(f);
                    }
                }
                fields = list.ToArray();
                serializedFields[type] = fields;
            }
            return fields;
        }

        internal static void FillDefaults(object obj) => FillDefaults(obj, 0);

        static void FillDefaults(object obj, int depth)
        {
            // Objects nested more than 7 levels below the component are left unfilled here,
            // whereas Unity's serializer allows nesting down to 10 levels.
            if (depth > 7) return;
            foreach (FieldInfo f in SerializedFieldsOf(obj.GetType()))
            {
                object v = f.GetValue(obj);
                if (v == null)
                {
                    v = NewDefault(f.FieldType);
                    if (v == null) continue;
                    f.SetValue(obj, v);
                }
                if (IsSerializableClass(v.GetType())) FillDefaults(v, depth + 1);
            }
        }
    }
}
