// Stand-in for UnityEngine.SceneManagement: scenes built from Assets/Scenes/<name>.layout, loaded on a later frame.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    /// <summary>A loaded (or loading, or unloaded) scene: its name and root objects.</summary>
    sealed class SceneData
    {
        internal readonly string name;
        internal readonly List<GameObject> roots = new List<GameObject>();
        internal bool loaded = true;
        internal SceneData(string name) { this.name = name; }
    }

    public struct Scene
    {
        readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }
        internal SceneData Data => data;
        public string name => data?.name;
        public bool isLoaded => data != null && data.loaded;
        public static bool operator ==(Scene a, Scene b) => a.data == b.data;
        public static bool operator !=(Scene a, Scene b) => a.data != b.data;
        public override bool Equals(object o) => o is Scene s && s == this;
        public override int GetHashCode() => data?.GetHashCode() ?? 0;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene(Engine.activeScene);

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            Engine.activeScene = scene.Data;
            return true;
        }

        public static Scene GetSceneByName(string name)
        {
            // Only an exact match on the scene's name counts here, while Unity also accepts the
            // scene's path as listed in the build settings. With no match the result is the
            // default Scene, whose name is null and whose isLoaded is false.
            foreach (var s in Engine.scenes) if (s.name == name) return new Scene(s);
            return default;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (System.IO.File.Exists(Engine.ScenePath(sceneName))) return new SceneOperation(sceneName, mode, true);
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
            return null;
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName) => new SceneOperation(sceneName, LoadSceneMode.Additive, false);
    }

    /// <summary>Loads or unloads a scene on the frame after it was asked for.</summary>
    sealed class SceneOperation : AsyncOperation
    {
        readonly string sceneName;
        readonly LoadSceneMode mode;
        readonly bool load;
        readonly int askedFrame = Engine.frameCount;

        internal SceneOperation(string sceneName, LoadSceneMode mode, bool load)
        {
            this.sceneName = sceneName;
            this.mode = mode;
            this.load = load;
        }

        protected internal override void Poll()
        {
            if (Engine.frameCount <= askedFrame) return;
            isDone = true;
            if (load) Engine.LoadScene(sceneName, mode);
            else Engine.UnloadScene(sceneName);
        }
    }
}
