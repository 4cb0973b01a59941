// Stand-in for UnityEngine: Object (destroyed objects compare equal to null), Destroy, Instantiate, FindObjectsOfType.
using System;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName;

        public string name
        {
            get
            {
                if (this is Component c && c.gameObject is GameObject g && !ReferenceEquals(g, this)) return g.name;
                return objectName;
            }
            set
            {
                if (this is Component c && c.gameObject is GameObject g && !ReferenceEquals(g, this)) { g.name = value; return; }
                objectName = value;
            }
        }

        static bool IsNull(Object o) => o is null || o.destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => !IsNull(exists);

        public override bool Equals(object other) => other is Object o ? this == o : (other == null && destroyed);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => (name ?? "") + " (" + GetType().FullName + ")";

        internal Object CloneAsset()
        {
            Object copy = (Object)MemberwiseClone();
            copy.destroyed = false;
            copy.objectName = name + "(Clone)";
            return copy;
        }

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            EngineHost.QueueDestroy(obj, t);
        }

        /// <summary>
        /// This stub marks the GameObject whether or not it has a parent, while Unity applies
        /// DontDestroyOnLoad only to root GameObjects (or components on them) and logs a warning
        /// otherwise.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject g = target as GameObject ?? (target as Component)?.gameObject;
            if (g != null) g.dontDestroyOnLoad = true;
        }

        public static Object Instantiate(Object original) =>
            EngineHost.Clone(original, null, false, default, default, false);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            EngineHost.Clone(original, null, false, position, rotation, true);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) =>
            EngineHost.Clone(original, parent, true, position, rotation, true);

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Instantiate((Object)original, position, rotation, parent);

        public static Object[] FindObjectsOfType(Type type) => EngineHost.FindObjects(type);
        public static T[] FindObjectsOfType<T>() where T : Object => (T[])EngineHost.FindObjects(typeof(T));

        public static Object FindObjectOfType(Type type)
        {
            Object[] all = EngineHost.FindObjects(type);
            return all.Length > 0 ? all[0] : null;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
    }
}
