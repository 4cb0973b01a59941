// Stand-in for UnityEngine: the player loop (EngineHost, stand-in only), object registry, messages, Invoke, destroy and clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class EngineHost // stand-in only
    {
        const BindingFlags InstanceAll = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<Component> components = new List<Component>();
        static List<Action> posted = new List<Action>();
        static readonly List<(Object obj, float due)> pendingDestroys = new List<(Object, float)>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static Action[] resetHooks, stepHooks;

        public static bool QuitRequested { get; set; } // stand-in only
        public static readonly List<Exception> ScriptExceptions = new List<Exception>(); // stand-in only: what scripts threw
        internal static bool InStep { get; private set; }

        public static void Run(int frames, float dt = 1 / 60f) // stand-in only
        {
            for (int i = 0; i < frames; i++) Step(dt);
        }

        public static void Step(float dt = 1 / 60f) // stand-in only
        {
            InStep = true;
            try
            {
                Time.deltaTime = dt * Time.timeScale;
                Time.fixedDeltaTime = Time.deltaTime; // FixedUpdate runs once a step, over the step's time
                Time.time += Time.deltaTime;
                // Advances by the unscaled dt, not by wall-clock time as in Unity, so a run of
                // steps gives the same timings every time; with timeScale 0.5 and the default dt,
                // time gains 1/120 a step while realtimeSinceStartup gains 1/60.
                Time.realtimeSinceStartup += dt;
                Time.frameCount++;

                // Actions queued by Post run first in the step; Unity has no such queue. The list
                // is swapped out before the loop, so an action that posts again waits for the
                // following step, and one that throws is reported without stopping the others.
                List<Action> actions = posted;
                posted = new List<Action>();
                foreach (Action a in actions)
                {
                    try { a(); }
                    catch (Exception e) { ReportException(e); }
                }

                MonoBehaviour[] live = components.OfType<MonoBehaviour>().ToArray();
                foreach (MonoBehaviour mb in live)
                    if (Runs(mb)) EnsureStarted(mb);
                foreach (MonoBehaviour mb in live)
                    if (Runs(mb) && mb.started) Call(mb, MessagesOf(mb).FixedUpdate);
                foreach (MonoBehaviour mb in live)
                    if (Runs(mb))
                    {
                        EnsureStarted(mb);
                        if (Runs(mb)) Call(mb, MessagesOf(mb).Update);
                    }
                RunInvokes();
                Coroutines.Step();
                foreach (MonoBehaviour mb in live)
                    if (Runs(mb) && mb.started) Call(mb, MessagesOf(mb).LateUpdate);
                Coroutines.EndOfFrame();
                // Each StepStandIn runs here, after end-of-frame coroutines and before queued
                // destroys; Unity has no such hook, and a hook that throws is reported while the
                // rest still run.
                foreach (Action hook in StepHooks())
                {
                    try { hook(); }
                    catch (Exception e) { ReportException(e); }
                }
                RunPendingDestroys();
                SceneManagement.SceneManager.EndOfStep();
            }
            finally
            {
                InStep = false;
            }
        }

        public static void Reset() // stand-in only
        {
            foreach (Component c in components) c.destroyed = true;
            foreach (GameObject g in gameObjects) g.destroyed = true;
            components.Clear();
            gameObjects.Clear();
            posted = new List<Action>();
            pendingDestroys.Clear();
            invokes.Clear();
            Coroutines.Clear();
            Time.Clear();
            SceneManagement.SceneManager.Clear();
            QuitRequested = false;
            InStep = false;
            ScriptExceptions.Clear();
            foreach (Action hook in ResetHooks()) hook();
        }

        internal static void Post(Action action) => posted.Add(action); // stand-in only

        internal static void Broadcast(string method, params object[] args) // stand-in only
        {
            args ??= Array.Empty<object>();
            foreach (GameObject g in gameObjects.ToArray())
                if (!g.destroyed && g.activeInHierarchy) SendToObject(g, method, args);
        }

        // ---- stand-in hooks found by reflection ----

        static Action[] ResetHooks() => resetHooks ??= FindHooks("ResetStandIn");
        static Action[] StepHooks() => stepHooks ??= FindHooks("StepStandIn");

        /// <summary>
        /// Unity has no such hooks: this gathers each loaded type's static parameterless void
        /// method of that name, sorted by full type name so they run in a fixed order, and
        /// ResetHooks and StepHooks keep the first result.
        /// </summary>
        static Action[] FindHooks(string name)
        {
            List<Action> hooks = new List<Action>();
            Type[] types;
            try { types = typeof(EngineHost).Assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            foreach (Type t in types.OrderBy(t => t.FullName, StringComparer.Ordinal))
            {
                if (t.ContainsGenericParameters) continue;
                MethodInfo m = t.GetMethod(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null && m.ReturnType == typeof(void)) hooks.Add((Action)m.CreateDelegate(typeof(Action)));
            }
            return hooks.ToArray();
        }

        // ---- errors ----

        internal static void ReportException(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            // Unity logs a script's exception and goes on; here it is also kept in
            // ScriptExceptions, after the reflection wrappers are peeled off so the script's own
            // exception is what is stored.
            ScriptExceptions.Add(e);
            Console.Error.WriteLine(e.GetType().FullName + ": " + e.Message + Environment.NewLine + e.StackTrace);
        }

        // ---- registry ----

        internal static void Register(GameObject g) => gameObjects.Add(g);

        internal static void Register(Component c) => components.Add(c);

        internal static IEnumerable<GameObject> LiveGameObjects() => gameObjects.Where(g => !g.destroyed).ToArray();

        // The object and its descendants, parents first; inactive ones (and below) left out unless asked.
        internal static List<GameObject> Descendants(GameObject root, bool includeInactive)
        {
            List<GameObject> list = new List<GameObject>();
            if (root.destroyed || (!includeInactive && !root.activeInHierarchy)) return list;
            Stack<Transform> stack = new Stack<Transform>();
            stack.Push(root.transformComponent);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                if (t.owner.destroyed || (!includeInactive && !t.owner.selfActive)) continue;
                list.Add(t.owner);
                for (int i = t.children.Count - 1; i >= 0; i--) stack.Push(t.children[i]);
            }
            return list;
        }

        internal static Object[] FindObjects(Type type)
        {
            List<Object> found = new List<Object>();
            if (type == typeof(GameObject))
                found.AddRange(gameObjects.Where(g => !g.destroyed && g.activeInHierarchy));
            else
                foreach (Component c in components)
                    if (!c.destroyed && type.IsInstanceOfType(c) && c.owner.activeInHierarchy) found.Add(c);
            Array result = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
            return (Object[])result;
        }

        // ---- messages ----

        internal sealed class Messages
        {
            /// <summary>
            /// Step and the lifecycle code send only these eight messages by themselves; Unity also
            /// sends others, such as physics and application callbacks, on its own.
            /// </summary>
            public MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy;
        }

        static readonly Dictionary<Type, Messages> messageCache = new Dictionary<Type, Messages>();
        static readonly Dictionary<(Type, string), MethodInfo[]> methodCache = new Dictionary<(Type, string), MethodInfo[]>();

        internal static Messages MessagesOf(MonoBehaviour mb)
        {
            Type t = mb.GetType();
            if (!messageCache.TryGetValue(t, out Messages m))
            {
                m = new Messages
                {
                    Awake = Parameterless(t, "Awake"), OnEnable = Parameterless(t, "OnEnable"),
                    Start = Parameterless(t, "Start"), FixedUpdate = Parameterless(t, "FixedUpdate"),
                    Update = Parameterless(t, "Update"), LateUpdate = Parameterless(t, "LateUpdate"),
                    OnDisable = Parameterless(t, "OnDisable"), OnDestroy = Parameterless(t, "OnDestroy"),
                };
                messageCache[t] = m;
            }
            return m;
        }

        // Every method of that name on the type or its bases, most derived first, private ones too.
        internal static MethodInfo[] MethodsNamed(Type type, string name)
        {
            if (!methodCache.TryGetValue((type, name), out MethodInfo[] found))
            {
                List<MethodInfo> list = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(InstanceAll))
                        if (m.Name == name && !m.IsGenericMethodDefinition && !list.Any(x => x.GetBaseDefinition() == m.GetBaseDefinition()))
                            list.Add(m);
                found = list.ToArray();
                methodCache[(type, name)] = found;
            }
            return found;
        }

        internal static MethodInfo Parameterless(Type type, string name) =>
            MethodsNamed(type, name).FirstOrDefault(m => m.GetParameters().Length == 0);

        // Picks the method matching the arguments, else the parameterless one.
        static MethodInfo Pick(Type type, string name, object[] args)
        {
            MethodInfo fallback = null;
            foreach (MethodInfo m in MethodsNamed(type, name))
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 0) { fallback ??= m; if (args.Length == 0) return m; continue; }
                if (ps.Length != args.Length) continue;
                bool ok = true;
                for (int i = 0; i < ps.Length && ok; i++)
                    ok = args[i] == null ? !ps[i].ParameterType.IsValueType : ps[i].ParameterType.IsInstanceOfType(args[i]);
                if (ok) return m;
            }
            return fallback;
        }

        internal static void Call(object target, MethodInfo m) => Call(target, m, null);

        internal static object Call(object target, MethodInfo m, object[] args)
        {
            if (m == null) return null;
            try
            {
                object r = m.Invoke(target, args == null || m.GetParameters().Length == 0 ? null : args);
                // Any called method that returns an IEnumerator is started as a coroutine, even
                // Awake, which Unity never runs as a coroutine.
                if (r is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
                return r;
            }
            catch (Exception e)
            {
                ReportException(e);
                return null;
            }
        }

        // SendMessage to every MonoBehaviour of one object; true when someone had the method.
        internal static bool SendToObject(GameObject g, string name, object[] args)
        {
            bool found = false;
            foreach (Component c in g.components.ToArray())
            {
                if (c.destroyed || !(c is MonoBehaviour)) continue;
                MethodInfo m = Pick(c.GetType(), name, args);
                if (m == null) continue;
                found = true;
                Call(c, m, args);
            }
            return found;
        }

        // ---- lifecycle ----

        static bool Runs(MonoBehaviour mb) => !mb.destroyed && !mb.disabled && mb.owner != null && mb.owner.activeInHierarchy;

        static void EnsureStarted(MonoBehaviour mb)
        {
            if (mb.started) return;
            mb.started = true;
            Call(mb, MessagesOf(mb).Start);
        }

        internal static Component AddComponent(GameObject g, Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
                throw new ArgumentException("AddComponent: " + type + " is not a component type");
            if (type == typeof(Transform)) return g.transformComponent;
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (r != null && g.GetComponent(r) == null) AddComponent(g, r);
            Component c = Create(type);
            c.owner = g;
            g.components.Add(c);
            Register(c);
            Serialization.FillDefaults(c);
            if (g.activeInHierarchy) Awaken(c); // as in Unity, an inactive object's scripts wake when it is activated
            return c;
        }

        static Component Create(Type type)
        {
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor == null) return (Component)RuntimeHelpers.GetUninitializedObject(type);
            try { return (Component)ctor.Invoke(null); }
            catch (TargetInvocationException e) { ReportException(e); return (Component)RuntimeHelpers.GetUninitializedObject(type); }
        }

        static void Awaken(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.awoken) return;
            mb.awoken = true;
            Call(mb, MessagesOf(mb).Awake);
            RefreshEnabled(mb);
        }

        // Sends OnEnable/OnDisable when the component's enabled-and-active state changed.
        internal static void RefreshEnabled(MonoBehaviour mb)
        {
            bool on = mb.awoken && !mb.destroyed && !mb.disabled && mb.owner != null && mb.owner.activeInHierarchy;
            if (on == mb.enableSent) return;
            mb.enableSent = on;
            Call(mb, on ? MessagesOf(mb).OnEnable : MessagesOf(mb).OnDisable);
        }

        // After SetActive or a parent change: OnEnable/OnDisable down the hierarchy; inactive objects lose their coroutines.
        internal static void RefreshHierarchy(GameObject root)
        {
            foreach (GameObject g in Descendants(root, true))
            {
                bool active = g.activeInHierarchy;
                foreach (Component c in g.components.ToArray())
                    if (c is MonoBehaviour mb && !mb.destroyed)
                    {
                        if (!active) Coroutines.StopOwner(mb);
                        if (active && !mb.awoken) Awaken(mb);
                        RefreshEnabled(mb);
                    }
            }
        }

        // ---- Invoke ----

        sealed class InvokeEntry
        {
            public MonoBehaviour owner;
            public string name;
            public MethodInfo method;
            public float due;
            public float rate;
            public long seq;
            public bool cancelled;
        }

        static long invokeSeq;

        internal static void AddInvoke(MonoBehaviour mb, string name, float time, float rate)
        {
            MethodInfo m = Parameterless(mb.GetType(), name);
            if (m == null)
            {
                Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + name + " couldn't be called.");
                return;
            }
            invokes.Add(new InvokeEntry { owner = mb, name = name, method = m, due = Time.time + time, rate = rate, seq = invokeSeq++ });
        }

        internal static void CancelInvokes(MonoBehaviour mb, string name)
        {
            foreach (InvokeEntry e in invokes)
                if (ReferenceEquals(e.owner, mb) && (name == null || e.name == name)) e.cancelled = true;
            invokes.RemoveAll(e => e.cancelled);
        }

        static void RunInvokes()
        {
            float now = Time.time;
            foreach (InvokeEntry e in invokes.Where(e => e.due <= now).OrderBy(e => e.due).ThenBy(e => e.seq).ToArray())
            {
                if (e.cancelled) continue;
                if (e.owner.destroyed) { e.cancelled = true; continue; }
                if (e.rate < 0f) e.cancelled = true;
                else e.due = e.rate > 0f ? e.due + e.rate : now + 1e-6f;
                Call(e.owner, e.method);
            }
            invokes.RemoveAll(e => e.cancelled);
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj, float t) => pendingDestroys.Add((obj, Time.time + t));

        static void RunPendingDestroys()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                float now = Time.time;
                var due = pendingDestroys.Where(p => p.due <= now).ToArray();
                if (due.Length == 0) return;
                pendingDestroys.RemoveAll(p => p.due <= now);
                foreach (var p in due)
                    if (!p.obj.destroyed) DestroyNow(p.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject g)
            {
                List<GameObject> all = Descendants(g, true);
                foreach (GameObject x in all)
                    foreach (Component c in x.components.ToArray())
                        if (c is MonoBehaviour mb && mb.enableSent) { mb.enableSent = false; Call(mb, MessagesOf(mb).OnDisable); }
                foreach (GameObject x in all)
                    foreach (Component c in x.components.ToArray())
                        if (c is MonoBehaviour mb && !mb.destroyed && mb.awoken) Call(mb, MessagesOf(mb).OnDestroy);
                g.transformComponent.Detach();
                foreach (GameObject x in all)
                {
                    foreach (Component c in x.components) Forget(c);
                    x.destroyed = true;
                    gameObjects.RemoveAll(y => ReferenceEquals(y, x));
                }
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.enableSent) { mb.enableSent = false; Call(mb, MessagesOf(mb).OnDisable); }
                    if (mb.awoken) Call(mb, MessagesOf(mb).OnDestroy);
                }
                c.owner?.components.RemoveAll(x => ReferenceEquals(x, c));
                Forget(c);
            }
            else obj.destroyed = true;
        }

        static void Forget(Component c)
        {
            c.destroyed = true;
            components.RemoveAll(x => ReferenceEquals(x, c));
            if (c is MonoBehaviour mb)
            {
                CancelInvokes(mb, null);
                Coroutines.StopOwner(mb);
            }
        }

        // Scene change: every root object not marked DontDestroyOnLoad goes, with OnDisable/OnDestroy.
        internal static void DestroySceneObjects()
        {
            foreach (GameObject g in gameObjects.ToArray())
                if (!g.destroyed && g.transformComponent.parentTransform == null && !g.dontDestroyOnLoad)
                    DestroyNow(g);
            pendingDestroys.RemoveAll(p => p.obj.destroyed);
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3 pos, Quaternion rot, bool placed)
        {
            if (original is null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return original.CloneAsset();

            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<(Component from, Component to)> pairs = new List<(Component, Component)>();
            GameObject root = CloneTree(source, map, pairs);
            root.name = source.name + "(Clone)";
            foreach (var (from, to) in pairs) Serialization.CopyFields(from, to, map);

            Transform rt = root.transformComponent, st = source.transformComponent;
            if (parent != null) rt.Attach(parent);
            if (placed) { rt.position = pos; rt.rotation = rot; }
            else if (parent == null || worldStays) { rt.position = st.position; rt.rotation = st.rotation; }

            foreach (var (_, to) in pairs) Serialization.FillDefaults(to);
            foreach (var (_, to) in pairs)
                if (!to.destroyed && to.gameObject.activeInHierarchy) Awaken(to);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            GameObject copy = new GameObject(source.name);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.selfActive = source.selfActive;
            map[source] = copy;
            Transform st = source.transformComponent, ct = copy.transformComponent;
            map[st] = ct;
            ct.localPosition = st.localPosition;
            ct.localRotation = st.localRotation;
            ct.localScale = st.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                // Copies are made without running their constructors or field initializers, unlike
                // Unity's Instantiate, which runs them; until Awake a copy's own fields hold only
                // what Serialization.CopyFields and FillDefaults put there.
                Component n = (Component)RuntimeHelpers.GetUninitializedObject(c.GetType());
                n.owner = copy;
                if (c is Behaviour b) ((Behaviour)n).disabled = b.disabled;
                copy.components.Add(n);
                Register(n);
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (Transform child in st.children.ToArray())
            {
                if (child.owner.destroyed) continue;
                GameObject cc = CloneTree(child.owner, map, pairs);
                cc.transformComponent.Attach(ct);
            }
            return copy;
        }
    }
}
