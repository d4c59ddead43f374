// Stand-in for the game engine (Unity), written for this project: scenes are made by builders that the
// host registers (Host.registerScene); loading runs the builder.
namespace UnityEngine
{
    internal class SceneData
    {
        internal readonly string name;
        internal bool loaded = true;
        internal SceneData(string name) { this.name = name; }
    }

    public class AsyncOperation : YieldInstruction { }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Additive }

    public struct LoadSceneParameters
    {
        public LoadSceneMode loadSceneMode;
        public LoadSceneParameters(LoadSceneMode mode) { loadSceneMode = mode; }
    }

    public struct Scene
    {
        internal readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }
        public string name => data?.name ?? "";
        public bool isLoaded => data != null && data.loaded;
    }

    public static class SceneManager
    {
        // Not additive: every scene object is destroyed at once, then the builder runs and its scene is active.
        public static void LoadScene(string sceneName) => Host.loadScene(sceneName, false);

        public static Scene LoadScene(string sceneName, LoadSceneParameters parameters) =>
            Host.loadScene(sceneName, parameters.loadSceneMode == LoadSceneMode.Additive);

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            Host.unloadScene(sceneName);
            return new AsyncOperation();
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            Host.activeScene = scene.data;
            return true;
        }

        public static Scene GetActiveScene() => new Scene(Host.activeScene);
    }
}
