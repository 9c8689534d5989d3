// Stand-in for the Unity engine's SceneManager, Scene, LoadSceneMode and AsyncOperation
// (UnityEngine.SceneManagement, UnityEngine). Scenes are the builders registered with
// EngineHost.RegisterScene; loads and unloads take effect at the end of the frame.
using System;

namespace UnityEngine
{
    public class AsyncOperation
    {
        internal AsyncOperation()
        {
        }

        public bool isDone { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive,
    }

    public struct Scene
    {
        internal Scene(string name)
        {
            this.name = name;
        }

        public string name { get; }

        public bool isLoaded => EngineHost.loadedScenes.Contains(name);

        public GameObject[] GetRootGameObjects()
        {
            if (!isLoaded)
            {
                throw new ArgumentException("The scene is not loaded.");
            }
            return EngineHost.Roots(name).ToArray();
        }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene()
        {
            return new Scene(EngineHost.activeScene);
        }

        public static Scene GetSceneByName(string name)
        {
            return new Scene(name);
        }

        /// <summary>At the end of the frame every object not kept by DontDestroyOnLoad goes, then the scene is built.</summary>
        public static void LoadScene(string sceneName)
        {
            EngineHost.LoadScene(sceneName, LoadSceneMode.Single);
        }

        /// <summary>Done once the scene is built, at the end of this frame.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            return EngineHost.LoadScene(sceneName, mode);
        }

        /// <summary>Destroys the scene's root objects at the end of this frame.</summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            return EngineHost.UnloadScene(sceneName);
        }
    }
}
