// Stand-in for the Unity engine: Resources, loading from the project's src/Resources/ folder (or the folder in the setting
// GAME_RESOURCES): text assets from <path>.*, prefabs from the descriptions <path>.prefab, blank placeholders for art.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>Marks the engine's art types (sprites, textures, sounds, materials ...): the stand-in answers a blank placeholder for them.</summary>
    internal interface IArtAsset
    {
    }

    public class TextAsset : Object
    {
        private readonly byte[] _bytes;

        public TextAsset(string text) : this(System.Text.Encoding.UTF8.GetBytes(text))
        {
        }

        internal TextAsset(byte[] bytes)
        {
            _bytes = bytes;
        }

        public string text
        {
            get { return System.Text.Encoding.UTF8.GetString(_bytes).TrimStart('\uFEFF'); }
        }

        public byte[] bytes
        {
            get { return _bytes; }
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();

        /// <summary>The project's art folders and the art type each holds: materials under "shaders/", sounds under
        /// "SFX_Music/" (SoundManager loads its list's clips untyped).</summary>
        private static readonly Dictionary<string, Type> ArtFolders = new Dictionary<string, Type>
        {
            { "shaders/", typeof(Material) },
            { "SFX_Music/", typeof(AudioClip) }
        };
        private static string _root;

        /// <summary>The folder resources are read from: the setting GAME_RESOURCES, else src/Resources above the working or program folder.</summary>
        public static string Root
        {
            get
            {
                if (_root == null)
                    _root = Environment.GetEnvironmentVariable("GAME_RESOURCES") ?? FindUp(Directory.GetCurrentDirectory()) ?? FindUp(AppContext.BaseDirectory);
                return _root;
            }
        }

        private static string FindUp(string dir)
        {
            for (DirectoryInfo d = new DirectoryInfo(dir); d != null; d = d.Parent)
            {
                string candidate = Path.Combine(d.FullName, "src", "Resources");
                if (Directory.Exists(candidate))
                    return candidate;
                if (File.Exists(Path.Combine(d.FullName, "Game.csproj")))
                    return candidate;
            }
            return null;
        }

        /// <summary>Forgets what was loaded and the folder, which the next load takes from the setting again.</summary>
        internal static void ClearCache()
        {
            _cache.Clear();
            _root = null;
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string key = systemTypeInstance.Name + ":" + path;
            if (_cache.TryGetValue(key, out Object cached) && cached)
                return cached;
            Object loaded = LoadUncached(path, systemTypeInstance);
            if (loaded != null)
                _cache[key] = loaded;
            return loaded;
        }

        private static Object LoadUncached(string path, Type type)
        {
            if (typeof(IArtAsset).IsAssignableFrom(type) && !type.IsAbstract)
            {
                Object art = (Object)Activator.CreateInstance(type, true);
                art.name = Path.GetFileName(path);
                return art;
            }
            string prefab = FilePath(path + ".prefab");
            bool wantsObject = type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
            if (wantsObject && prefab != null && File.Exists(prefab))
            {
                GameObject go = PrefabLoader.Load(prefab, Path.GetFileName(path));
                return typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : go;
            }
            if (type == typeof(Object) || type == typeof(TextAsset))
            {
                string file = FindText(path);
                if (file != null)
                    return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
            }
            // An untyped load names no art type: the folder where the project keeps an art type tells it.
            if (type == typeof(Object))
                foreach (KeyValuePair<string, Type> folder in ArtFolders)
                    if (path.StartsWith(folder.Key))
                        return Load(path, folder.Value);
            return null;
        }

        /// <summary>The file or folder at a path under the root; as in Unity, the path's case doesn't matter.</summary>
        private static string FilePath(string relative)
        {
            if (Root == null)
                return null;
            string current = Root;
            foreach (string part in relative.Replace('\\', '/').Split('/'))
            {
                if (part.Length == 0)
                    continue;
                string exact = Path.Combine(current, part);
                if (File.Exists(exact) || Directory.Exists(exact) || !Directory.Exists(current))
                {
                    current = exact;
                    continue;
                }
                string match = null;
                foreach (string entry in Directory.GetFileSystemEntries(current))
                    if (string.Equals(Path.GetFileName(entry), part, StringComparison.OrdinalIgnoreCase))
                        match = entry;
                current = match ?? exact;
            }
            return current;
        }

        private static string FindText(string path)
        {
            string full = FilePath(path);
            if (full == null)
                return null;
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir))
                return null;
            foreach (string file in Directory.GetFiles(dir))
                if (!file.EndsWith(".prefab") && string.Equals(Path.GetFileNameWithoutExtension(file), Path.GetFileName(full), StringComparison.OrdinalIgnoreCase))
                    return file;
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            T one = Load<T>(path);
            return one != null ? new[] { one } : new T[0];
        }
    }
}
