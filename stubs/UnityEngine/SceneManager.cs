// Stand-in for Unity's scene management: a scene is a name (scenes themselves are not written);
// loading one makes a new empty scene, destroys what was not kept with DontDestroyOnLoad, raises
// sceneLoaded and sends OnLevelWasLoaded. LoadSceneAsync climbs over a few frames first.
using System;
using System.Linq;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        public Scene(string name) { this.name = name; }
        public string name { get; }
    }

    public static class SceneManager
    {
        private const string StartScene = "Main";
        private static string activeScene = StartScene;
        private static string pending;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager()
        {
            EngineHost.Cleared += () => { activeScene = StartScene; pending = null; sceneLoaded = null; };
        }

        public static Scene GetActiveScene() => new Scene(activeScene);

        /// <summary>Called during a frame, the load happens once the frame is over, as in Unity.</summary>
        public static void LoadScene(string sceneName)
        {
            pending = sceneName;
            if (!EngineHost.inStep) LoadPending();
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var operation = new AsyncOperation();
            var loader = new GameObject("SceneLoader").AddComponent<SceneLoader>();
            Object.DontDestroyOnLoad(loader.gameObject);
            loader.StartCoroutine(loader.Load(sceneName, operation));
            return operation;
        }

        internal static void LoadPending()
        {
            if (pending == null) return;
            string sceneName = pending;
            pending = null;
            foreach (GameObject go in EngineHost.Objects().Where(g => g.transform.parent == null && g.sceneName != null))
                EngineHost.DestroyNow(go);
            activeScene = sceneName;
            sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
            foreach (GameObject go in EngineHost.Objects())
                if (go.activeInHierarchy) go.SendMessage("OnLevelWasLoaded", -1, SendMessageOptions.DontRequireReceiver);
        }

        private class SceneLoader : MonoBehaviour
        {
            internal System.Collections.IEnumerator Load(string sceneName, AsyncOperation operation)
            {
                while (operation.progress < 0.9f)
                {
                    yield return null;
                    operation.progress = Mathf.Min(0.9f, operation.progress + 0.3f);
                }
                yield return null;
                LoadScene(sceneName);
                operation.progress = 1f;
                operation.isDone = true;
                Destroy(gameObject);
            }
        }
    }
}
