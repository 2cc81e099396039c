// Stand-in for the Unity engine's assets and services (Resources, TextAsset, Sprite, AudioClip, AudioSource,
// Canvas, PlayerPrefs, SceneManager), written for this project. Resources reads the files copied beside the
// build from src/Resources; PlayerPrefs keeps a JSON file under the user's home as Unity does on Linux.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class Canvas : Behaviour
    {
        public float scaleFactor = 1;
    }

    /// <summary>Plays nothing; prints the name of the clip it would play.</summary>
    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip audioClip) => Engine.Print("[sound] " + audioClip?.name);
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            var key = typeof(T).Name + ":" + path;
            if (!Engine.loaded.TryGetValue(key, out var asset))
                Engine.loaded[key] = asset = Read(typeof(T), path);
            return asset as T;
        }

        private static Object Read(Type type, string path)
        {
            if (type == typeof(GameObject))
                return Engine.prefabBuilders.TryGetValue(path, out var build) ? Engine.Prefab(build) : null;
            var folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            var file = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            if (file == null)
                return null;
            var name = Path.GetFileName(path);
            if (type == typeof(TextAsset))
                return new TextAsset { name = name, text = File.ReadAllText(file) };
            if (type == typeof(Sprite))
                return new Sprite { name = name };
            if (type == typeof(AudioClip))
                return new AudioClip { name = name };
            return null;
        }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;

        private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "DefaultCompany", "Game", "prefs");

        private static Dictionary<string, object> Values =>
            values ??= File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) : new Dictionary<string, object>();

        internal static void Reload() => values = null;

        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? v.ToString() : defaultValue;

        public static void SetString(string key, string value) => Values[key] = value;

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
        }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>Builds the scene that the player registered under that name, at the end of the frame.</summary>
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);

        public static AsyncOperation LoadSceneAsync(string sceneName) => Engine.LoadScene(sceneName);
    }
}
