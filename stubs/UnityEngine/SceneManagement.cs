// Stand-in for UnityEngine.SceneManagement (scenes registered by the host, loaded at the start of the next frame), written for this project's scripts.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        internal int Handle;
        internal Scene(int handle) { Handle = handle; }
        private SceneManager.Entry Info => SceneManager.Get(Handle);
        public string name => Info?.Name;
        public string path => Info?.Path;
    }

    public static class SceneManager
    {
        internal sealed class Entry
        {
            public string Name, Path;
            public System.Action Build;
        }

        internal const int DontDestroyHandle = -1;
        private static readonly Entry _dontDestroy = new Entry { Name = "DontDestroyOnLoad", Path = "" };
        private static readonly List<Entry> _scenes = new List<Entry>();
        internal static int Active;
        internal static int Pending;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static Entry Get(int handle) => handle == DontDestroyHandle ? _dontDestroy : handle > 0 && handle <= _scenes.Count ? _scenes[handle - 1] : null;

        internal static void Register(string name, string path, System.Action build)
        {
            _scenes.Add(new Entry { Name = name, Path = path, Build = build });
        }

        public static Scene GetActiveScene() => new Scene(Active);

        public static void LoadScene(string sceneName)
        {
            int i = _scenes.FindIndex(s => s.Name == sceneName || s.Path == sceneName);
            if (i < 0)
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            Pending = i + 1;
        }

        internal static void RaiseLoaded() => sceneLoaded?.Invoke(new Scene(Active), LoadSceneMode.Single);

        internal static void Clear()
        {
            _scenes.Clear();
            Active = Pending = 0;
            sceneLoaded = null;
        }
    }
}
