// Stand-in for Unity's UnityEngine.SceneManagement, written for this project: the scenes are those the host registers,
// in build order; a load takes effect at the end of the frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Only isDone is kept here; Unity's AsyncOperation also has progress,
        /// allowSceneActivation, priority and a completed event, which this stub does not provide.
        /// </summary>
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
        internal Engine.SceneData data;

        public string name => data?.name;
        public int buildIndex => data?.buildIndex ?? -1;
    }

    public static class SceneManager
    {
        private static readonly List<(int index, bool additive, AsyncOperation operation)> loads = new List<(int, bool, AsyncOperation)>();
        private static readonly List<(string name, AsyncOperation operation)> unloads = new List<(string, AsyncOperation)>();

        public static Scene GetActiveScene() => new Scene { data = Engine.active };

        public static void LoadScene(string sceneName) => Queue(IndexOf(sceneName), false);

        public static void LoadScene(int sceneBuildIndex) => Queue(sceneBuildIndex, false);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Queue(IndexOf(sceneName), mode == LoadSceneMode.Additive);

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => Queue(sceneBuildIndex, mode == LoadSceneMode.Additive);

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var operation = new AsyncOperation();
            unloads.Add((sceneName, operation));
            return operation;
        }

        private static int IndexOf(string sceneName) => Host.registeredScenes.FindIndex(s => s.name == sceneName);

        private static AsyncOperation Queue(int index, bool additive)
        {
            var operation = new AsyncOperation();
            if (index < 0 || index >= Host.registeredScenes.Count)
            {
                Debug.LogError($"Scene with build index {index} couldn't be loaded because it has not been added to the build settings");
                operation.isDone = true;
                return operation;
            }
            loads.Add((index, additive, operation));
            return operation;
        }

        /// <summary>The end of the frame: queued unloads, then loads.</summary>
        internal static void RunPendingLoads()
        {
            foreach (var unload in unloads.ToList())
            {
                unloads.Remove(unload);
                Engine.SceneData scene = Engine.scenes.FirstOrDefault(s => s.name == unload.name);
                if (scene != null)
                {
                    Engine.UnloadScene(scene);
                }
                unload.operation.isDone = true;
            }
            foreach (var load in loads.ToList())
            {
                loads.Remove(load);
                var (name, build) = Host.registeredScenes[load.index];
                Engine.BuildScene(name, load.index, build, load.additive);
                load.operation.isDone = true;
            }
        }

        internal static void ClearPending()
        {
            loads.Clear();
            unloads.Clear();
        }
    }
}

// Stand-in for Unity's settings (PlayerPrefs, Screen, Resolution, QualitySettings, Cursor), written for this project:
// PlayerPrefs live in PlayerPrefs.json under Application.persistentDataPath, read on first use and written by Save.
namespace UnityEngine
{
    using System.Globalization;
    using System.IO;
    using System.Text.Encodings.Web;
    using System.Text.Json;

    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;
        private static string loadedFrom;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        /// <summary>The values, read from the file at the current path when not yet read from there.</summary>
        private static Dictionary<string, object> Values
        {
            get
            {
                string path = FilePath;
                if (values == null || loadedFrom != path)
                {
                    values = Load(path);
                    loadedFrom = path;
                }
                return values;
            }
        }

        public static void SetFloat(string key, float value) => Values[key] = value;

        public static void SetInt(string key, int value) => Values[key] = value;

        public static void SetString(string key, string value) => Values[key] = value;

        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;

        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteAll() => Values.Clear();

        public static void Save()
        {
            string path = FilePath;
            Dictionary<string, object> all = Values;
            var file = new PrefsFile
            {
                floats = all.Where(p => p.Value is float).ToDictionary(p => p.Key, p => (float)p.Value),
                ints = all.Where(p => p.Value is int).ToDictionary(p => p.Key, p => (int)p.Value),
                strings = all.Where(p => p.Value is string).ToDictionary(p => p.Key, p => (string)p.Value),
            };
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(file, new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
        }

        private static Dictionary<string, object> Load(string path)
        {
            var loaded = new Dictionary<string, object>();
            if (!File.Exists(path))
            {
                return loaded;
            }
            try
            {
                PrefsFile file = JsonSerializer.Deserialize<PrefsFile>(File.ReadAllText(path));
                foreach (var p in file.floats ?? new Dictionary<string, float>())
                {
                    loaded[p.Key] = p.Value;
                }
                foreach (var p in file.ints ?? new Dictionary<string, int>())
                {
                    loaded[p.Key] = p.Value;
                }
                foreach (var p in file.strings ?? new Dictionary<string, string>())
                {
                    loaded[p.Key] = p.Value;
                }
            }
            catch (JsonException e)
            {
                Debug.LogWarning($"PlayerPrefs: {path} is not readable ({e.Message}); starting empty");
                loaded.Clear();
            }
            return loaded;
        }

        private sealed class PrefsFile
        {
            public Dictionary<string, float> floats { get; set; }
            public Dictionary<string, int> ints { get; set; }
            public Dictionary<string, string> strings { get; set; }
        }

        internal static void DropCache()
        {
            values = null;
            loadedFrom = null;
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }

        /// <summary>
        /// The refresh rate in the text is fixed at 60Hz in this stub, while Unity's Resolution
        /// carries the display's actual refresh rate and prints that.
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0} x {1} @ 60Hz", width, height);
    }

    /// <summary>A 1920 x 1080 full-screen display with a fixed list of resolutions.</summary>
    public static class Screen
    {
        private static readonly Resolution[] all =
        {
            new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1366, height = 768 },
            new Resolution { width = 1600, height = 900 },
            new Resolution { width = 1920, height = 1080 },
            new Resolution { width = 2560, height = 1440 },
        };

        public static Resolution[] resolutions => (Resolution[])all.Clone();
        public static Resolution currentResolution { get; private set; }
        public static int width => currentResolution.width;
        public static int height => currentResolution.height;
        public static bool fullScreen { get; set; }

        static Screen() => Reset();

        /// <summary>
        /// Unity delays a resolution switch until the current frame ends, and in windowed play
        /// currentResolution stays the display's own mode. This stub applies the size at once and
        /// stores it as currentResolution, so width and height return the new values right away.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            currentResolution = new Resolution { width = width, height = height };
            fullScreen = fullscreen;
        }

        internal static void Reset() => SetResolution(1920, 1080, true);
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public enum CursorLockMode
    {
        None,
        Locked,
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static partial class Host
    {
        /// <summary>Screen, quality and cursor back to their defaults; PlayerPrefs read again from the file at the current path.</summary>
        static partial void ResetSettings()
        {
            UnityEngine.Screen.Reset();
            QualitySettings.vSyncCount = 1;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            PlayerPrefs.DropCache();
        }
    }
}
