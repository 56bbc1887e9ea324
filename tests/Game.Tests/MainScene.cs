/*
 * Keeps one booted Main instance in static state for the tests: Root, the captured console log and
 * a per-boot temporary persistent data path. Boot has to run before Find, Click or IsPlaying,
 * since they read Root and the scene objects it creates. Output reads the writer that Boot
 * installs. Boot resets the engine loop and clears static state through reflection, so each test
 * starts without singletons, click history or input locks left over from an earlier one.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using SOLNEVO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests;

// Boots the prefab Main the way the host does, and acts on it the way a user would.
static class MainScene
{
    private static StringWriter _log;

    public static GameObject Root { get; private set; }
    public static string Output => _log.ToString();

    public static GameObject Boot(int frames = 3)
    {
        EngineLoop.Reset();
        // Nulls the private static _instance of every ScriptableObject type in the game assembly
        // that has one, so singletons from an earlier boot are not reused.
        foreach (var type in typeof(HexDatabase).Assembly.GetTypes())
            if (typeof(ScriptableObject).IsAssignableFrom(type) && type.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic) is FieldInfo f)
                f.SetValue(null, null);
        // Sets the last click frame to -1000, well before any frame of the new run.
        typeof(ClickCooldown).GetField("_lastClickFrame", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, -1000);
        ((HashSet<string>)typeof(InputLock).GetField("_locks", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
        // A fresh writer for each boot means Output holds only this boot's console text.
        Console.SetOut(_log = new StringWriter());
        EngineLoop.ResourcesRoot = FindResources();
        // A new temporary directory each boot keeps save files from carrying over between tests.
        Application.persistentDataPath = Directory.CreateTempSubdirectory("solnevo-test").FullName;
        Root = Object.Instantiate(Resources.Load<GameObject>("Main"));
        // Steps three frames by default so start-up code runs before the caller asserts.
        Steps(frames);
        return Root;
    }

    public static void Steps(int frames)
    {
        for (int i = 0; i < frames; i++) EngineLoop.Step();
    }

    public static T Find<T>(string name) where T : Component =>
        Root.GetComponentsInChildren<T>(true).Single(c => c.name == name);

    public static void Click(string button)
    {
        var b = Find<Button>(button);
        // Fails with the button's name if it is hidden or not interactable. Otherwise it sends a
        // pointer click and steps one frame so the click's effects are applied.
        Assert.True(b.IsActive() && b.IsInteractable(), button + " cannot be clicked");
        b.OnPointerClick(new PointerEventData(EventSystem.current));
        EngineLoop.Step();
    }

    public static void Press(KeyCode key)
    {
        // The key is held for exactly one engine step.
        Input.SetKey(key, true);
        EngineLoop.Step();
        Input.SetKey(key, false);
    }

    /// <summary>
    /// A preset counts as playing when any playing source has one of its clips.
    /// </summary>
    public static bool IsPlaying(AudioPreset preset) =>
        Object.FindObjectsOfType<AudioSource>().Any(s => s.isPlaying && preset.Clips.Contains(s.clip));

    /// <summary>
    /// Walks up from the build output directory, then from this source file's directory, supplied
    /// by CallerFilePath. It returns the first ancestor that contains src/Assets/Resources.
    /// </summary>
    private static string FindResources([CallerFilePath] string source = "")
    {
        foreach (var start in new[] { AppContext.BaseDirectory, Path.GetDirectoryName(source) })
            for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, "src", "Assets", "Resources")))
                    return Path.Combine(dir.FullName, "src", "Assets", "Resources");
        throw new DirectoryNotFoundException("src/Assets/Resources");
    }
}
