using SOLNEVO;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests;

public class UiPartsTests
{
    private readonly ITestOutputHelper _out;
    public UiPartsTests(ITestOutputHelper o) => _out = o;

    [Fact]
    public void Explore()
    {
        MainScene.Boot();
        MainScene.Click("PlayButton");
        MainScene.Steps(10);
        var ws = WeatherSystem.Instance;
        var ps = ws.GetComponent<ParticleSystem>();
        var snow = Resources.Load<HexWeather>("Weather/Snow");
        ws.SetWeather(snow, HexWeather.Severity.High);
        var map = GameClient.Instance.GetHexMap();
        _out.WriteLine($"size {map.Size} bounds {ws.strategicMapView.GetRendererBounds().center} {ws.strategicMapView.GetRendererBounds().size} pos {ws.transform.position} scale {ps.shape.scale} rate {ps.emission.rateOverTime.constant} playing {ps.isPlaying} cam {Camera.main.transform.position}");
        for (int i = 0; i < 5; i++) { MainScene.Steps(1); _out.WriteLine($"vel {ps.velocityOverLifetime.x.constant} {ps.velocityOverLifetime.y.constant} {ps.velocityOverLifetime.z.constant} rate {ps.emission.rateOverTime.constant} speed {ps.main.startSpeed.constantMax}"); }
        _out.WriteLine(MainScene.Output);
    }
}
