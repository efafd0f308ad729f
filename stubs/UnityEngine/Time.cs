// Stand-in for Unity's time and player loop (Time, Debug, Gizmos, Application, the inspector attributes), written for this project.
// Host is the stand-in's own entry point, not Unity's API: it registers scenes, runs frames and the example's commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        /// <summary>
        /// Unity clamps deltaTime by Time.maximumDeltaTime and reads realtimeSinceStartup from the
        /// wall clock. Here deltaTime is simply dt times timeScale, with no clamp, and
        /// realtimeSinceStartup grows only by the dt passed to each step.
        /// </summary>
        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
            realtimeSinceStartup += dt;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledDeltaTime = realtimeSinceStartup = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception,
    }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message);

        /// <summary>
        /// The context argument is ignored here, unlike Unity, which uses it to highlight the
        /// object when the console entry is selected.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);

        public static void LogWarning(object message) => Write(LogType.Warning, message);

        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);

        public static void LogError(object message) => Write(LogType.Error, message);

        public static void LogError(object message, Object context) => Write(LogType.Error, message);

        public static void LogException(Exception exception) => Write(LogType.Exception, exception);

        /// <summary>
        /// logMessageReceived always gets an empty stack trace here, where Unity passes one. For
        /// LogException the condition is the exception's whole ToString rather than Unity's type
        /// and message with a separate trace. Newlines are flattened only in the console copy.
        /// </summary>
        private static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            string mark = type == LogType.Log ? "" : type == LogType.Warning ? "[warning] " : "[error] ";
            Console.WriteLine(mark + text.Replace("\r", "").Replace('\n', ' '));
            Application.RaiseLog(text, type);
        }
    }

    /// <summary>Editor drawing: does nothing here.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static Matrix4x4 matrix { get; set; }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawRay(Vector3 from, Vector3 direction)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>
        /// This path is settable from inside this assembly and fixed to one folder under local
        /// application data. Unity's is read-only and depends on the platform and on the company
        /// and product names.
        /// </summary>
        public static string persistentDataPath { get; internal set; } = DefaultDataPath();

        /// <summary>
        /// Unlike Unity's player, which shuts down, this only sets a flag. Host.Run and Host.Wait
        /// check it between commands and steps, so the current frame still finishes.
        /// </summary>
        public static void Quit()
        {
            Host.QuitRequested = true;
        }

        internal static void RaiseLog(string text, LogType type) => logMessageReceived?.Invoke(text, "", type);

        internal static string DefaultDataPath() => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity3d", "Game");
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        /// <summary>
        /// These inspector attributes discard their arguments. Unity's keep them in readonly fields
        /// (header, tooltip, min and max, minLines and maxLines).
        /// </summary>
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TextAreaAttribute : Attribute
    {
        public TextAreaAttribute(int minLines, int maxLines)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;
        public Type m_Type2;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2)
        {
            m_Type0 = requiredComponent;
            m_Type1 = requiredComponent2;
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3)
        {
            m_Type0 = requiredComponent;
            m_Type1 = requiredComponent2;
            m_Type2 = requiredComponent3;
        }
    }

    /// <summary>
    /// The stand-in's host (not Unity's API): registers the scenes in build order, loads one, runs frames
    /// (Host.Step) and the example's commands, and resets all engine state for tests.
    /// </summary>
    public static partial class Host
    {
        public const float FrameTime = 1f / 60f;

        internal static readonly List<(string name, Action build)> registeredScenes = new List<(string, Action)>();

        public static bool QuitRequested { get; internal set; }

        /// <summary>Where PlayerPrefs and other saved files go (tests point it at a temporary folder).</summary>
        public static string PersistentDataPath
        {
            get => Application.persistentDataPath;
            set => Application.persistentDataPath = value;
        }

        public static void RegisterScene(string name, Action build) => registeredScenes.Add((name, build));

        /// <summary>Loads a registered scene at once, as the player does at start.</summary>
        public static void LoadScene(string name)
        {
            int index = registeredScenes.FindIndex(s => s.name == name);
            if (index < 0)
            {
                throw new ArgumentException($"Scene '{name}' is not registered");
            }
            Engine.BuildScene(name, index, registeredScenes[index].build, false);
        }

        /// <summary>An object kept out of every scene: never awakened, never found; Instantiate makes live copies.</summary>
        public static GameObject Prefab(string name)
        {
            var prefab = new GameObject(name);
            prefab.scene?.roots.Remove(prefab);
            prefab.scene = null;
            return prefab;
        }

        /// <summary>The first object in the loaded scenes with that name, active ones first.</summary>
        public static GameObject Find(string name)
        {
            return Engine.LiveObjects().FirstOrDefault(g => g.name == name) ?? Engine.AllObjects().FirstOrDefault(g => g.name == name);
        }

        /// <summary>One frame of the player loop.</summary>
        public static void Step(float dt = FrameTime)
        {
            Time.Advance(dt);
            InputFrame();
            PhysicsFrame();
            foreach (MonoBehaviour b in Engine.Live<MonoBehaviour>())
            {
                if (b.isActiveAndEnabled && !b.started)
                {
                    b.started = true;
                    Engine.SendMessage(b, "Start");
                }
            }
            foreach (MonoBehaviour b in Engine.Live<MonoBehaviour>())
            {
                if (b.isActiveAndEnabled && b.started)
                {
                    Engine.SendMessage(b, "Update");
                }
            }
            Engine.RunCoroutinesAndInvokes();
            NavigationFrame();
            MediaFrame();
            foreach (MonoBehaviour b in Engine.Live<MonoBehaviour>())
            {
                if (b.isActiveAndEnabled && b.started)
                {
                    Engine.SendMessage(b, "LateUpdate");
                }
            }
            InputEndFrame();
            Engine.RunDestroys();
            SceneManager.RunPendingLoads();
        }

        /// <summary>Runs frames for that long.</summary>
        public static void Wait(float seconds)
        {
            int frames = Mathf.RoundToInt(seconds / FrameTime);
            for (int i = 0; i < frames && !QuitRequested; i++)
            {
                Step();
            }
        }

        /// <summary>Runs commands, one a line, until the input ends or the game quits; then writes PlayerPrefs, as Unity does at quit.</summary>
        public static void Run(TextReader commands)
        {
            string line;
            while (!QuitRequested && (line = commands.ReadLine()) != null)
            {
                Execute(line);
            }
            PlayerPrefs.Save();
        }

        public static void Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                return;
            }
            Console.WriteLine("> " + line);
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "wait":
                    Wait(float.Parse(rest, CultureInfo.InvariantCulture));
                    return;
                case "where":
                    Console.WriteLine(Where(rest));
                    return;
            }
            bool handled = false;
            InputCommand(verb, rest, ref handled);
            UiCommand(verb, rest, ref handled);
            if (!handled)
            {
                Console.WriteLine($"unknown command: {line}");
            }
        }

        public static string Where(string name)
        {
            GameObject go = Find(name);
            if (go == null)
            {
                return $"{name}: not found";
            }
            Vector3 p = go.transform.position;
            Vector3 r = go.transform.eulerAngles;
            string text = $"{name}: position ({F(p.x)}, {F(p.y)}, {F(p.z)}) rotation ({F(r.x)}, {F(r.y)}, {F(r.z)}) active {go.activeInHierarchy}";
            foreach (Component c in go.components)
            {
                string described = c.Describe();
                if (described != null)
                {
                    text += "; " + described;
                }
            }
            return text;
        }

        private static string F(float v)
        {
            float rounded = (float)Math.Round(v, 2);
            return (rounded == 0f ? 0f : rounded).ToString("0.##", CultureInfo.InvariantCulture);
        }

        /// <summary>Destroys every object and clears time, scenes, input and settings state (for tests).</summary>
        public static void Reset()
        {
            Engine.Clear();
            registeredScenes.Clear();
            SceneManager.ClearPending();
            Time.Reset();
            QuitRequested = false;
            ResetInput();
            ResetPhysics();
            ResetSettings();
        }

        static partial void InputFrame();

        static partial void InputEndFrame();

        static partial void PhysicsFrame();

        static partial void NavigationFrame();

        static partial void MediaFrame();

        static partial void ResetInput();

        static partial void ResetPhysics();

        static partial void ResetSettings();

        static partial void InputCommand(string verb, string rest, ref bool handled);

        static partial void UiCommand(string verb, string rest, ref bool handled);
    }
}

namespace UnityEngine.Assertions
{
    /// <summary>Named by a script's using directive; nothing calls it.</summary>
    public static class Assert
    {
    }
}
