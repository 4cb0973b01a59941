// Stand-in for UnityEngine: Resources.Load returns what the host or a test registered under a path, else null.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static void Register(string path, Object obj) => assets[path] = obj; // stand-in only

        internal static void ResetStandIn() => assets.Clear(); // stand-in only

        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null || !assets.TryGetValue(path, out Object obj) || obj == null) return null;
            if (systemTypeInstance.IsInstanceOfType(obj)) return obj;
            if (obj is GameObject g && typeof(Component).IsAssignableFrom(systemTypeInstance)) return g.GetComponent(systemTypeInstance);
            return null;
        }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        /// <summary>
        /// The operation comes back already done with progress 1 here, whereas Unity's unload
        /// finishes over later frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true, progress = 1f };
    }
}
