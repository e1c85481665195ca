// Stand-in of the Unity engine (not Unity's code): scene loading. The host registers how each
// build index is built (Engine.AddScene); a load happens at the end of the frame.
using System;

namespace UnityEngine.SceneManagement {
    public enum LoadSceneMode { Single = 0 }

    public struct Scene {
        public int buildIndex { get; }
        internal Scene(int index) { buildIndex = index; }
    }

    public static class SceneManager {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() => new Scene(Engine.activeScene);
        public static void LoadScene(int sceneBuildIndex) => Engine.SceneToLoad(sceneBuildIndex);
        internal static void Loaded(Scene s) => sceneLoaded?.Invoke(s, LoadSceneMode.Single);
        internal static void Clear() => sceneLoaded = null;
    }
}
