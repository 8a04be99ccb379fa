// Stand-in for the Unity engine: scenes, loaded from the host's scene table (EngineHost.Scenes) instead of scene files.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        private readonly string _name;

        internal Scene(string name)
        {
            _name = name;
        }

        public string name
        {
            get { return _name; }
        }

        public bool isLoaded
        {
            get { return _name != null && SceneManager.Loaded.Contains(_name); }
        }

        public bool IsValid()
        {
            // Valid here only once loaded, while Unity already counts a scene that is still
            // loading as valid.
            return isLoaded;
        }

        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in EngineHost.Roots())
                if (go._scene == _name)
                    roots.Add(go);
            return roots.ToArray();
        }

        public static bool operator ==(Scene a, Scene b)
        {
            return a._name == b._name;
        }

        public static bool operator !=(Scene a, Scene b)
        {
            return a._name != b._name;
        }

        public override bool Equals(object obj)
        {
            return obj is Scene s && s == this;
        }

        public override int GetHashCode()
        {
            return _name == null ? 0 : _name.GetHashCode();
        }
    }

    public static class SceneManager
    {
        internal const string DontDestroyScene = "DontDestroyOnLoad";
        internal static readonly List<string> Loaded = new List<string>();
        private static readonly List<KeyValuePair<AsyncOperation, Action>> _pending = new List<KeyValuePair<AsyncOperation, Action>>();
        private static string _active;
        private static string _building;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static string CurrentSceneForNewObjects
        {
            get { return _building ?? _active; }
        }

        internal static void ResetState()
        {
            Loaded.Clear();
            _pending.Clear();
            _active = null;
            _building = null;
            sceneLoaded = null;
        }

        public static int sceneCount
        {
            get { return Loaded.Count; }
        }

        public static Scene GetActiveScene()
        {
            return new Scene(_active);
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded)
                return false;
            _active = scene.name;
            return true;
        }

        public static Scene GetSceneByName(string name)
        {
            return new Scene(Loaded.Contains(name) ? name : null);
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            LoadSceneAsync(sceneName, mode);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            // The build index counts through the host's scene table in its key order, not through
            // the build settings as in Unity.
            LoadScene(new List<string>(EngineHost.Scenes.Keys)[sceneBuildIndex]);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        /// <summary>The load happens at the start of the next frame that finds allowSceneActivation set.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!EngineHost.Scenes.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            AsyncOperation op = new AsyncOperation();
            _pending.Add(new KeyValuePair<AsyncOperation, Action>(op, () => PerformLoad(sceneName, mode)));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            AsyncOperation op = new AsyncOperation();
            _pending.Add(new KeyValuePair<AsyncOperation, Action>(op, () => Unload(sceneName)));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            return UnloadSceneAsync(scene.name);
        }

        internal static void ProcessPending()
        {
            foreach (KeyValuePair<AsyncOperation, Action> entry in _pending.ToArray())
            {
                if (!entry.Key.allowSceneActivation)
                    continue;
                _pending.Remove(entry);
                entry.Value();
                entry.Key.Finish();
            }
        }

        private static void Unload(string name)
        {
            foreach (GameObject root in new Scene(name).GetRootGameObjects())
                EngineHost.DestroyNow(root);
            Loaded.Remove(name);
            if (_active == name)
                _active = Loaded.Count > 0 ? Loaded[0] : null;
        }

        internal static void PerformLoad(string name, LoadSceneMode mode)
        {
            if (!EngineHost.Scenes.TryGetValue(name, out Action build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            if (mode == LoadSceneMode.Single)
            {
                foreach (string loaded in Loaded.ToArray())
                    Unload(loaded);
                Loaded.Clear();
                Time.timeSinceLevelLoad = 0f;
            }
            Loaded.Add(name);
            if (mode == LoadSceneMode.Single || _active == null)
                _active = name;
            _building = name;
            try
            {
                EngineHost.Build(false, build);
            }
            finally
            {
                _building = null;
            }
            sceneLoaded?.Invoke(new Scene(name), mode);
        }
    }
}
