// Stand-in for UnityEngine: scenes by name and build index; loading destroys the scene's objects and raises sceneLoaded.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction, IEngineWait
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;

        internal string sceneName;

        bool IEngineWait.keepWaiting => !isDone;
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Only Single is declared here; Unity also has Additive.
    /// </summary>
    public enum LoadSceneMode { Single = 0 }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        public static readonly List<string> sceneNames = new List<string> { "Intro", "Garage" }; // stand-in only

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static Scene active = new Scene { name = "", buildIndex = -1 };
        static string pendingLoad;
        static readonly List<AsyncOperation> pendingAsync = new List<AsyncOperation>();

        public static Scene GetActiveScene() => active;

        /// <summary>
        /// The index is looked up in this name list rather than in the build settings.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneNames[sceneBuildIndex]);

        public static void LoadScene(string sceneName)
        {
            if (EngineHost.InStep) pendingLoad = sceneName;
            else Load(sceneName);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            AsyncOperation op = new AsyncOperation { sceneName = sceneName };
            pendingAsync.Add(op);
            return op;
        }

        // End of a step: a pending LoadScene, then asynchronous loads (0.9 first, activation on a later step).
        internal static void EndOfStep()
        {
            if (pendingLoad != null)
            {
                string n = pendingLoad;
                pendingLoad = null;
                Load(n);
            }
            foreach (AsyncOperation op in pendingAsync.ToArray())
            {
                if (op.progress < 0.9f) { op.progress = 0.9f; continue; }
                if (!op.allowSceneActivation) continue;
                pendingAsync.Remove(op);
                Load(op.sceneName);
                op.progress = 1f;
                op.isDone = true;
            }
        }

        static void Load(string sceneName)
        {
            // An unknown name is added to the list and loaded here, whereas Unity refuses a scene
            // that is not in the build settings and logs an error.
            if (!sceneNames.Contains(sceneName)) sceneNames.Add(sceneName);
            EngineHost.DestroySceneObjects();
            active = new Scene { name = sceneName, buildIndex = sceneNames.IndexOf(sceneName) };
            UnityAction<Scene, LoadSceneMode> handlers = sceneLoaded;
            if (handlers == null) return;
            foreach (UnityAction<Scene, LoadSceneMode> h in handlers.GetInvocationList())
            {
                try { h(active, LoadSceneMode.Single); }
                catch (System.Exception e) { EngineHost.ReportException(e); }
            }
        }

        internal static void Clear()
        {
            sceneNames.Clear();
            sceneNames.Add("Intro");
            sceneNames.Add("Garage");
            sceneLoaded = null;
            active = new Scene { name = "", buildIndex = -1 };
            pendingLoad = null;
            pendingAsync.Clear();
        }
    }
}
