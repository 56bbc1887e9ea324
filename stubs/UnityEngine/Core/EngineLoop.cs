// Stand-in for Unity's player loop (headless): EngineLoop (the host's and tests' driver), Time, Debug, Application, PlayerPrefs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private static readonly List<MonoBehaviour> _behaviours = new();
        private static readonly List<Coroutine> _coroutines = new();
        private static readonly List<Object> _toDestroy = new();
        private static MonoBehaviour[] _sorted;
        private static long _seq;

        public static string ResourcesRoot { get; set; } = "Resources";
        public static bool QuitRequested { get; internal set; }

        internal static void Register(MonoBehaviour mb)
        {
            mb._seq = ++_seq;
            mb._order = mb.GetType().GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            _behaviours.Add(mb);
            _sorted = null;
        }

        internal static void AddCoroutine(Coroutine co) => _coroutines.Add(co);

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in _coroutines) if (co._owner == (object)owner) co._done = true;
        }

        internal static void QueueDestroy(Object obj) => _toDestroy.Add(obj);

        public static void Step(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            if (_sorted == null || _sorted.Any(b => b._destroyed))
            {
                _behaviours.RemoveAll(b => b._destroyed);
                _sorted = _behaviours.OrderBy(b => b._order).ToArray();
            }
            MonoBehaviour[] list = _sorted;
            foreach (var mb in list)
            {
                if (mb._started || mb._destroyed || !mb.isActiveAndEnabled) continue;
                mb._started = true;
                if (Messages.Send(mb, "Start") is System.Collections.IEnumerator e && mb.isActiveAndEnabled) mb.StartCoroutine(e);
            }
            // Only Update is sent each frame; unlike Unity, LateUpdate and FixedUpdate are never
            // called.
            Send(list, "Update");
            foreach (var co in _coroutines.ToArray())
                if (!co._done && co.Ready) co.Advance();
            _coroutines.RemoveAll(c => c._done);
            while (_toDestroy.Count > 0)
            {
                var batch = _toDestroy.ToArray();
                _toDestroy.Clear();
                foreach (var o in batch) Object.DestroyNow(o);
            }
            Input.EndFrame();
        }

        private static void Send(MonoBehaviour[] list, string message)
        {
            foreach (var mb in list)
                if (mb._started && !mb._destroyed && mb.isActiveAndEnabled && Messages.Find(mb.GetType(), message) != null)
                    Messages.Send(mb, message);
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames && !QuitRequested; i++) Step();
        }

        public static void RunSeconds(float seconds) => Run((int)Math.Ceiling(seconds * 60f - 1e-3f));

        public static void Reset()
        {
            foreach (var g in GameObject.Scene.Where(g => g.transform.parent == null).ToArray()) Object.DestroyNow(g);
            GameObject.Scene.Clear();
            _behaviours.Clear();
            _coroutines.Clear();
            _toDestroy.Clear();
            _sorted = null;
            Time.Reset();
            PlayerPrefs.Clear();
            Resources.Clear();
            QuitRequested = false;
            Application.LastOpenedURL = null;
            Input.Reset();
        }
    }

    public static class Time
    {
        internal static double _time;

        /// <summary>
        /// deltaTime is the value Step was given, 1/60 by default, not measured time; with no
        /// timeScale, scaled and unscaled time agree.
        /// </summary>
        public static float deltaTime { get; private set; }
        public static float time => (float)_time;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            deltaTime = dt;
            _time += dt;
            frameCount++;
        }

        internal static void Reset()
        {
            _time = 0;
            deltaTime = 0;
            frameCount = 0;
        }
    }

    public static class Debug
    {
        public static void Log(object message, Object context = null) => Write("Log", message);
        public static void LogWarning(object message, Object context = null) => Write("Warning", message);
        public static void LogError(object message, Object context = null) => Write("Error", message);
        public static void LogException(Exception exception, Object context = null) => Write("Exception", exception);

        private static void Write(string level, object message) => Console.Out.WriteLine($"[{level}] {message}");
    }

    public static class Application
    {
        private static string _persistentDataPath;

        public static bool isPlaying => true;
        public static string LastOpenedURL { get; internal set; }

        public static string persistentDataPath
        {
            // Each process gets its own folder under the temp path, made on first read, unlike
            // Unity's fixed per-application folder; two processes therefore share no saves unless
            // this is set.
            get => _persistentDataPath ??= Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "solnevo-" + Environment.ProcessId)).FullName;
            set => _persistentDataPath = value;
        }

        public static void Quit() => EngineLoop.QuitRequested = true;
        public static void OpenURL(string url) => LastOpenedURL = url;
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Only floats are stored, kept in memory and cleared by EngineLoop.Reset, unlike Unity's
        /// PlayerPrefs, which persist to disk and also hold ints and strings.
        /// </summary>
        private static readonly Dictionary<string, float> _values = new();

        public static float GetFloat(string key, float defaultValue = 0) => _values.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetFloat(string key, float value) => _values[key] = value;
        internal static void Clear() => _values.Clear();
    }
}
