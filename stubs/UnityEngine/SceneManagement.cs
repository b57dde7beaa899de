// Stand-in for Unity's UnityEngine.SceneManagement and the UnityEngine.Audio namespace: scenes are
// registered by name by the player and loaded by the engine at the end of the frame.
using UnityEngine.Events;

namespace UnityEngine.Audio { }

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return new Scene { name = Engine.activeScene }; }
        public static void LoadScene(string sceneName) { Engine.LoadScene(sceneName); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return Engine.LoadScene(sceneName); }

        internal static void Reset() { sceneLoaded = null; }

        internal static void OnLoaded(string name)
        {
            if (sceneLoaded == null) return;
            foreach (UnityAction<Scene, LoadSceneMode> listener in sceneLoaded.GetInvocationList())
            {
                try { listener(new Scene { name = name }, LoadSceneMode.Single); }
                catch (System.Exception e) { Debug.LogException(e); }
            }
        }
    }
}
