/*
 * Checks UI and effect components in the running main scene: a weather particle system, a screen
 * fade, sprite-cycling images and a hover-aware button. Each test starts a game through StartGame.
 * It then calls the component directly and advances time with counted MainScene.Steps. Finally it
 * asserts on the resulting Unity state, and some tests also check the captured MainScene.Output
 * log.
 */
using SOLNEVO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests;

public class UiPartsTests
{
    /// <summary>
    /// Centres the mouse before clicking PlayButton, then runs ten steps so the game scene exists
    /// before the test reads its singletons.
    /// </summary>
    private static void StartGame()
    {
        MainScene.Boot();
        Input.SetMousePosition(new Vector3(Screen.width / 2f, Screen.height / 2f));
        MainScene.Click("PlayButton");
        MainScene.Steps(10);
    }

    [Fact]
    public void WeatherAppliesSeverityOverTheMapFollowsWindAndCameraAndStops()
    {
        StartGame();
        var weather = WeatherSystem.Instance;
        var system = weather.GetComponent<ParticleSystem>();
        var renderer = weather.GetComponent<ParticleSystemRenderer>();
        var snow = Resources.Load<HexWeather>("Weather/Snow");
        var high = snow.highSeveritySettings;
        var size = GameClient.Instance.GetHexMap().Size;
        var camera = Camera.main.transform;

        // Low is applied first and High right after, so the asserts show that the later call fully
        // replaces the earlier settings.
        weather.SetWeather(snow, HexWeather.Severity.Low);
        weather.SetWeather(snow, HexWeather.Severity.High);
        var main = system.main;
        Assert.True(system.isPlaying);
        Assert.Equal((high.minLifetime, high.maxLifetime), (main.startLifetime.constantMin, main.startLifetime.constantMax));
        Assert.Equal((high.minSpeed, high.maxSpeed), (main.startSpeed.constantMin, main.startSpeed.constantMax));
        Assert.Equal((high.minSize, high.maxSize), (main.startSize.constantMin, main.startSize.constantMax));
        Assert.Equal(high.startColor, main.startColor.color);
        var noise = system.noise;
        Assert.True(noise.enabled);
        Assert.Equal((high.noiseStrength, high.noiseFrequency, high.noiseScrollSpeed, ParticleSystemNoiseQuality.Medium),
            (noise.strength.constant, noise.frequency, noise.scrollSpeed.constant, noise.quality));
        Assert.Same(snow.particleMaterial, renderer.sharedMaterial);
        Assert.Equal(("Weather", 10), (renderer.sortingLayerName, renderer.sortingOrder));
        var sheet = system.textureSheetAnimation;
        Assert.True(sheet.enabled && sheet.mode == ParticleSystemAnimationMode.Sprites && sheet.spriteCount == 1);
        Assert.Same(snow.particleSprite, sheet.GetSprite(0));
        // Emission scales with map area. With 2 per hex on a 10 by 8 map, the rate is 2 * 10 * 8 =
        // 160.
        Assert.Equal(high.emissionRatePerHex * size.x * size.y, system.emission.rateOverTime.constant);
        var bounds = weather.strategicMapView.GetRendererBounds();
        // The emitter sits over the centre of the map renderer's bounds, halfway in z between the
        // camera and zero.
        Assert.Equal(new Vector3(bounds.center.x, bounds.center.y, camera.position.z / 2), weather.transform.position);
        Assert.Equal((ParticleSystemShapeType.Box, new Vector3(size.x, size.y, 1)), (system.shape.shapeType, system.shape.scale));

        // At nearDistance, one step must give wind within baseWindDirection plus or minus
        // windTurbulence on each axis, with the full emission rate.
        camera.position = weather.transform.position + new Vector3(0, 0, -snow.nearDistance);
        MainScene.Steps(1);
        var wind = (system.velocityOverLifetime.x.constant, system.velocityOverLifetime.y.constant);
        Assert.InRange(wind.Item1, high.baseWindDirection.x - high.windTurbulence, high.baseWindDirection.x + high.windTurbulence);
        Assert.InRange(wind.Item2, high.baseWindDirection.y - high.windTurbulence, high.baseWindDirection.y + high.windTurbulence);
        Assert.Equal(high.emissionRatePerHex * size.x * size.y, system.emission.rateOverTime.constant, 3);
        // At farDistance, the wind must change, and the lod multipliers must scale both the
        // emission rate and the top start speed, compared to three decimals.
        camera.position = weather.transform.position + new Vector3(0, 0, -snow.farDistance);
        MainScene.Steps(1);
        Assert.NotEqual(wind, (system.velocityOverLifetime.x.constant, system.velocityOverLifetime.y.constant));
        Assert.Equal(high.emissionRatePerHex * size.x * size.y * high.lodEmissionRateMultiplier, system.emission.rateOverTime.constant, 3);
        Assert.Equal(high.maxSpeed * high.lodStartSpeedMultiplier, system.main.startSpeed.constantMax, 3);
        // Nine hundred more steps check that the system is still playing.
        MainScene.Steps(900);
        Assert.True(system.isPlaying);

        // Three known modules are switched off. The unknown name 'Rain' must only log a warning.
        weather.ToggleFeature("Noise", false);
        weather.ToggleFeature("VelocityOverLifetime", false);
        weather.ToggleFeature("Emission", false);
        weather.ToggleFeature("Rain", true);
        Assert.False(system.noise.enabled || system.velocityOverLifetime.enabled || system.emission.enabled);
        Assert.Contains("[Warning] [WeatherSystem] ToggleFeature: Unknown feature name 'Rain'", MainScene.Output);

        // Severity None stops the system.
        weather.SetWeather(snow, HexWeather.Severity.None);
        Assert.False(system.isPlaying);
        // Medium snow restarts it; a null weather afterwards must stop it again without logging an
        // exception.
        weather.SetWeather(snow, HexWeather.Severity.Medium);
        weather.SetWeather(null, HexWeather.Severity.Medium);
        Assert.False(system.isPlaying);
        Assert.DoesNotContain("[Exception]", MainScene.Output);
    }

    [Fact]
    public void FadeTweensTheSpriteAlphaAfterTheDelayAboveOrBelowTheCanvasAndCallsBack()
    {
        StartGame();
        var sprite = MainScene.Find<SpriteRenderer>("Fade");
        int canvasOrder = GameClient.Instance.Canvas.sortingOrder;
        Assert.False(sprite.gameObject.activeSelf);
        int calls = 0;

        // The call passes a 0.5 s fade, a 0.25 s delay and true, and the sorting-order assert
        // shows that this places the sprite one above the canvas.
        FadeView.Instance.FadeOut(0.5f, 0.25f, true, () => calls++);
        Assert.True(sprite.gameObject.activeSelf);
        Assert.Equal(canvasOrder + 1, sprite.sortingOrder);
        // The step counts bracket the delay and the tween. After 14 steps alpha is still 0. After
        // 30 it is mid-fade with no callback. After 45 the sprite is opaque black and the callback
        // has run once.
        MainScene.Steps(14);
        Assert.Equal(0f, sprite.color.a);
        MainScene.Steps(16);
        Assert.InRange(sprite.color.a, 0.1f, 0.9f);
        Assert.Equal(0, calls);
        MainScene.Steps(15);
        Assert.Equal((Color.black, 1), (sprite.color, calls));

        // Passing false with no delay puts the sprite one below the canvas. After 30 steps it is
        // transparent and deactivated, and the callback count reaches 2.
        FadeView.Instance.FadeIn(0.5f, 0, false, () => calls++);
        Assert.Equal(canvasOrder - 1, sprite.sortingOrder);
        MainScene.Steps(15);
        Assert.InRange(sprite.color.a, 0.1f, 0.9f);
        Assert.True(sprite.gameObject.activeSelf);
        MainScene.Steps(15);
        Assert.Equal((0f, 2), (sprite.color.a, calls));
        Assert.False(sprite.gameObject.activeSelf);
    }

    [Fact]
    public void AnimatedImageCyclesItsSpritesShowsOneStillAndHidesWithNone()
    {
        StartGame();
        // Both AnimatedImage children of the dialog start with their Image disabled until
        // Initialize is called.
        var window = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Windows/DialogWindow"), GameClient.Instance.Canvas.transform);
        var animated = window.GetComponentsInChildren<AnimatedImage>();
        var images = animated.Select(a => a.GetComponent<Image>()).ToArray();
        Assert.False(images[0].enabled || images[1].enabled);
        var background = ScriptableObject.CreateInstance<HexBackground>();
        // JsonUtility fills the private animation data, giving three sprite paths at 10 frames per
        // second.
        JsonUtility.FromJsonOverwrite("{\"_animation\": {\"_sprites\": [\"Art/Test/A\", \"Art/Test/B\", \"Art/Test/C\"], \"_framesPerSecond\": 10}}", background);
        var sprites = background.Animation.Sprites;

        animated[0].Initialize(sprites, background.Animation.FramesPerSecond);
        // sprites[1..2] is a one-element slice, so the second image must keep showing sprites[1].
        animated[1].Initialize(sprites[1..2], 10);
        var shown = new List<int>();
        // Sampling every six steps records the first image's sprite index. It must advance one
        // frame per sample and wrap after the third, giving 0, 1, 2, 0.
        for (int frame = 0; frame < 24; frame += 6)
        {
            shown.Add(Array.IndexOf(sprites, images[0].sprite));
            Assert.Same(sprites[1], images[1].sprite);
            MainScene.Steps(6);
        }
        Assert.Equal(new[] { 0, 1, 2, 0 }, shown);
        Assert.True(images[0].enabled && images[1].enabled);

        // A null sprite list must disable the image.
        animated[1].Initialize(null, 0);
        Assert.False(images[1].enabled);
    }

    [Fact]
    public void ButtonExtRaisesHoverBeginAndEndOnPointerEnterAndExit()
    {
        StartGame();
        // A bare ButtonExt on the canvas, driven by calling its pointer handlers directly rather
        // than through raycasts.
        var button = new GameObject("HoverButton").AddComponent<ButtonExt>();
        button.transform.SetParent(GameClient.Instance.Canvas.transform, false);
        var events = new List<string>();
        button.onHoverBegin.AddListener(() => events.Add("begin"));
        button.onHoverEnd.AddListener(() => events.Add("end"));

        var pointer = new PointerEventData(EventSystem.current);
        button.OnPointerEnter(pointer);
        Assert.Equal(new[] { "begin" }, events);
        button.OnPointerExit(pointer);
        Assert.Equal(new[] { "begin", "end" }, events);

        // A persistent call is written into the serialized _onHoverBegin through JSON. It points
        // at the AudioSource by instance ID with method Play, so entering must start playback.
        var source = button.gameObject.AddComponent<AudioSource>();
        source.clip = HexDatabase.Instance.GetAudioPreset("MenuAmbience").Clips[0];
        JsonUtility.FromJsonOverwrite($"{{\"_onHoverBegin\": {{\"persistentCalls\": [{{\"target\": {source.GetInstanceID()}, \"method\": \"Play\"}}]}}}}", button);
        button.OnPointerEnter(pointer);
        Assert.True(source.isPlaying);
    }
}
