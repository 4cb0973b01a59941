// Stand-in for UnityEngine: GameObject with name, tag, layer, active state, components and messages by name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformComponent;
        internal bool selfActive = true;
        internal bool dontDestroyOnLoad;
        string tagValue = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transformComponent = new Transform();
            transformComponent.owner = this;
            components.Add(transformComponent);
            EngineHost.Register(this);
            EngineHost.Register(transformComponent);
        }

        public Transform transform => transformComponent;
        public GameObject gameObject => this;

        /// <summary>
        /// Any string is accepted as a tag in this stub, while Unity raises an error when the tag
        /// is not defined in the project's tag list.
        /// </summary>
        public string tag { get => tagValue; set => tagValue = value; }
        /// <summary>
        /// Any int is stored as the layer in this stub, while Unity logs an error for a layer
        /// outside 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf => selfActive;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transformComponent; t != null; t = t.parentTransform)
                    if (!t.owner.selfActive) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            selfActive = value;
            EngineHost.RefreshHierarchy(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType) => EngineHost.AddComponent(this, componentType);

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (!c.destroyed && c is T t) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in components)
                if (!c.destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (GameObject g in EngineHost.Descendants(this, includeInactive))
            {
                T t = g.GetComponent<T>();
                if (t != null) return t;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            foreach (GameObject g in EngineHost.Descendants(this, includeInactive))
                list.AddRange(g.GetComponents<T>());
            return list.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transformComponent; t != null; t = t.parentTransform)
            {
                if (!t.owner.activeInHierarchy) continue;
                T c = t.owner.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public static GameObject Find(string name)
        {
            string[] parts = name.Split('/');
            bool rooted = name.StartsWith("/");
            foreach (GameObject g in EngineHost.LiveGameObjects())
            {
                if (!g.activeInHierarchy || g.name != parts[parts.Length - 1]) continue;
                Transform t = g.transformComponent;
                bool ok = true;
                for (int i = parts.Length - 2; i >= 0 && ok; i--)
                {
                    if (parts[i].Length == 0) { ok = i == 0 && t.parentTransform == null; break; }
                    t = t.parentTransform;
                    ok = t != null && t.owner.name == parts[i];
                }
                if (ok && rooted && t.parentTransform != null) ok = false;
                if (ok) return g;
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, whereas Unity throws for
        /// it.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject g in EngineHost.LiveGameObjects())
                if (g.tagValue == tag && g.activeInHierarchy) list.Add(g);
            return list.ToArray();
        }

        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool found = EngineHost.SendToObject(this, methodName, value == null ? Array.Empty<object>() : new[] { value });
            if (!found && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }
}
