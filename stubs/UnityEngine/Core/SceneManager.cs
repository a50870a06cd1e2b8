// Stand-in for the Unity engine: scenes, their registry and loading. Written from how the game's scripts call them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        internal SceneManager.SceneDefinition definition;
        internal int handle;

        public string name
        {
            get { return definition?.name; }
        }

        public int buildIndex
        {
            get { return definition?.buildIndex ?? -1; }
        }

        public bool IsValid()
        {
            return definition != null && handle == SceneManager.CurrentHandle;
        }

        public GameObject[] GetRootGameObjects()
        {
            int h = handle;
            return EngineHost.gameObjects.Where(g => g && g.transform.parent == null && g.sceneHandle == h).ToArray();
        }
    }

    public static class SceneManager
    {
        internal sealed class SceneDefinition
        {
            internal string name;
            internal int buildIndex;
            internal Action build;
        }

        internal const int DontDestroyHandle = -1;
        private static readonly List<SceneDefinition> registry = new List<SceneDefinition>();
        private static SceneDefinition active;
        internal static SceneDefinition pending;
        internal static int CurrentHandle { get; private set; }

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene()
        {
            return new Scene { definition = active, handle = CurrentHandle };
        }

        public static void LoadScene(string sceneName)
        {
            Request(ByName(sceneName), sceneName);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            Request(ByIndex(sceneBuildIndex), sceneBuildIndex.ToString());
        }

        private static void Request(SceneDefinition scene, string asked)
        {
            if (scene == null)
            {
                Debug.LogError("Scene '" + asked + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            pending = scene;
        }

        internal static SceneDefinition ByName(string name)
        {
            return registry.FirstOrDefault(s => s.name == name);
        }

        internal static SceneDefinition ByIndex(int index)
        {
            return index >= 0 && index < registry.Count ? registry[index] : null;
        }

        internal static void Register(string name, Action build)
        {
            registry.Add(new SceneDefinition { name = name, buildIndex = registry.Count, build = build });
        }

        internal static void LoadNow(SceneDefinition scene)
        {
            if (scene == null)
            {
                Debug.LogError("No such scene in the build settings.");
                return;
            }
            active = scene;
            CurrentHandle++;
            EngineHost.BuildScene(scene.build);
            Scene loaded = GetActiveScene();
            EngineHost.Guard(() => sceneLoaded?.Invoke(loaded, LoadSceneMode.Single));
        }

        internal static void ResetState()
        {
            registry.Clear();
            active = null;
            pending = null;
            sceneLoaded = null;
        }
    }
}
