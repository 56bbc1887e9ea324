/*
 * Checks the main menu and the audio handler. The first test boots the Main prefab through
 * MainScene and walks the menu through its states: it opens with ambience, the volume slider
 * writes to PlayerPrefs and the mixer, and Escape closes and reopens the menu. The Load button
 * appears once a save file exists, then the link buttons and Quit are tried. The other two tests
 * build a bare AudioHandler on a fresh loop. They drive ambience priorities and pooled one-shot
 * effects with in-memory presets from Preset, and measure time in engine frames through
 * MainScene.Steps.
 */
using SOLNEVO;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests;

public class MainMenuTests
{
    [Fact]
    public void MainMenuOpensWithAmbienceAndAnswersVolumeEscapeDemoAndQuit()
    {
        MainScene.Boot();
        Assert.DoesNotContain("[Exception]", MainScene.Output);
        var menu = MainScene.Find<Canvas>("MainMenu").gameObject;
        bool Shown(string button) => MainScene.Find<Button>(button).gameObject.activeSelf;
        Assert.True(menu.activeSelf);
        Assert.True(Shown("PlayButton"));
        // Before any game starts, Play is the only one of these buttons shown.
        Assert.False(Shown("ResumeButton") || Shown("SaveButton") || Shown("LoadButton") || Shown("DemoPitchButton"));
        var ambience = HexDatabase.Instance.GetAudioPreset("MenuAmbience");
        Assert.True(MainScene.IsPlaying(ambience));

        MainScene.Find<Slider>("VolumeSlider").value = 0.5f;
        // The slider value is stored unchanged, while the mixer gets decibels: 20·log10(0.5) ≈
        // -6.02, checked to two decimals.
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("MasterVolume"));
        var mixer = TestData.Get<AudioMixer>(AudioHandler.Instance, "_mixer");
        Assert.True(mixer.GetFloat("MasterVolume", out float db));
        Assert.Equal(-6.02f, db, 2);

        MainScene.Press(KeyCode.Escape);
        // The ambience is checked only after these frames, the same 70-frame wait the Playing
        // helper below uses.
        MainScene.Steps(70);
        Assert.False(menu.activeSelf);
        Assert.False(MainScene.IsPlaying(ambience));

        // An empty JSON object in save.json is enough for the next menu opening to offer Load.
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "save.json"), "{}");
        MainScene.Press(KeyCode.Escape);
        Assert.True(menu.activeSelf && Shown("LoadButton"));
        Assert.True(MainScene.IsPlaying(ambience));
        MainScene.Click("DemoPitchButton");
        // Only the scheme of each opened link is checked.
        Assert.StartsWith("https://", Application.LastOpenedURL);
        MainScene.Click("DemoEmailButton");
        Assert.StartsWith("mailto:", Application.LastOpenedURL);

        MainScene.Click("QuitButton");
        Assert.True(EngineLoop.QuitRequested);
        Assert.DoesNotContain("[Exception]", MainScene.Output);
    }

    /// <summary>
    /// Builds a preset in memory whose private clip list holds one path under Audio/Test. IsPlaying
    /// then matches sources against that clip.
    /// </summary>
    private static AudioPreset Preset(string name)
    {
        var preset = ScriptableObject.CreateInstance<AudioPreset>();
        JsonUtility.FromJsonOverwrite($"{{\"_clips\": [\"Audio/Test/{name}\"]}}", preset);
        preset.name = name;
        return preset;
    }

    [Fact]
    public void AmbienceOfHighestPriorityPlaysAndPopBringsBackTheNext()
    {
        EngineLoop.Reset();
        var audio = new GameObject("Audio").AddComponent<AudioHandler>();
        AudioPreset low = Preset("Low"), high = Preset("High"), other = Preset("Other");
        // Steps 70 frames, then reports whether low, high and other are playing, in that order.
        bool[] Playing() { MainScene.Steps(70); return new[] { MainScene.IsPlaying(low), MainScene.IsPlaying(high), MainScene.IsPlaying(other) }; }

        audio.PlayAmbience(low);
        Assert.Equal(new[] { true, false, false }, Playing());
        // A pushed entry at priority 5 overrides the ambience set by PlayAmbience.
        audio.PushAmbience(high, 5);
        Assert.Equal(new[] { false, true, false }, Playing());
        // A plain PlayAmbience replaces the base ambience but stays hidden under the pushed high,
        // and popping priority 5 reveals it.
        audio.PlayAmbience(other);
        Assert.Equal(new[] { false, true, false }, Playing());
        audio.PopAmbience(5);
        Assert.Equal(new[] { false, false, true }, Playing());
        // A null preset without a priority stops everything, including the base.
        audio.PlayAmbience((AudioPreset)null);
        Assert.Equal(new[] { false, false, false }, Playing());
        audio.PlayAmbience(low);
        audio.PlayAmbience(high, 5);
        Assert.Equal(new[] { false, true, false }, Playing());
        // A null preset at priority 5 clears that level, so low, set beneath it, plays again.
        audio.PlayAmbience((AudioPreset)null, 5);
        Assert.Equal(new[] { true, false, false }, Playing());
        audio.PushAmbience(high, 5);
        // PopAmbience without a priority leaves the entry pushed at 5 in place, so high keeps
        // playing.
        audio.PopAmbience();
        Assert.Equal(new[] { false, true, false }, Playing());
    }

    [Fact]
    public void SfxSourceIsReleasedAfterItsClip()
    {
        EngineLoop.Reset();
        var audio = new GameObject("Audio").AddComponent<AudioHandler>();
        bool done = false;
        // The callback fires when the clip ends: still pending after 55 frames, done by 65.
        audio.PlaySfx(Preset("Hit"), () => done = true);
        var source = Object.FindObjectOfType<AudioSourcePool>().GetComponentInChildren<AudioSource>();
        Assert.True(source.isPlaying);
        MainScene.Steps(55);
        Assert.True(source.gameObject.activeSelf);
        Assert.False(done);
        MainScene.Steps(10);
        Assert.False(source.gameObject.activeSelf);
        Assert.True(done);
        audio.PlaySfx(Preset("Hit"));
        // The second effect gets the same released source back from the pool instead of a new one.
        Assert.Same(source, Object.FindObjectOfType<AudioSourcePool>().GetComponentInChildren<AudioSource>());
    }
}
