/*
 * Plays the story map through the booted Main prefab and saves from the Escape menu. It then
 * changes the game and loads, checking that a state string and the rebuilt map views match what
 * was saved. State compresses the day, player, hero 1, its squads, the owner of interaction 3,
 * Gold and the fog mask into one string, so any of these differing after a load fails the test. A
 * second test shows that saving with no game running writes nothing.
 */
using SOLNEVO;
using SOLNEVO.Strategic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests;

public class SaveLoadTests
{
    private static string SavePath => Path.Combine(Application.persistentDataPath, "save.json");
    /// <summary>
    /// Reads GameClient's private save file on each access, so after a load it returns the new one.
    /// </summary>
    private static Savefile Save => TestData.Get<Savefile>(GameClient.Instance, "_savefile");
    private static bool Shown(string button) => MainScene.Find<Button>(button).gameObject.activeSelf;

    // Drives the hero as the map view does, then lets the walk and the day end play out.
    private static void Play(Action<IStrategicGameMediator> order)
    {
        order(StrategicGameMediator.Instance);
        MainScene.Steps(300);
        Assert.False(InputLock.IsLock);
    }

    private static string State()
    {
        var map = Save.StrategicMap.Map;
        var hero = map.GetHero(1);
        var squads = Save.GetHeroData(hero).Squads.Select(s => $"{s.Uid}x{s.AliveUnitCount}/{s.Health}");
        var fog = Save.StrategicMap.FogOfWarMask.Select(f => f ? '1' : '0');
        // Interaction 3 is the capturable building whose owner goes into the state string.
        var mine = ((CapturableBuildingInteraction)map.GetInteraction(3)).Player;
        return $"{Save.Day} {Save.Player} {hero.Position} {hero.StepsLeft} {string.Join(",", squads)} {mine} {map.GlobalVariables.GetInt("Gold")} {string.Concat(fog)}";
    }

    [Fact]
    public void SavedGameIsPutBackByLoadWithItsViews()
    {
        MainScene.Boot();
        var menu = MainScene.Find<Canvas>("MainMenu").gameObject;
        MainScene.Click("PlayButton");
        MainScene.Steps(120);
        Play(m => m.MoveHero(1, new Vector2Int(6, 7)));
        Play(m => m.EndPlayerTurn());
        Play(m => m.MoveHero(1, new Vector2Int(6, 5)));
        // Walking onto (6,7) earlier captured interaction 3 for Red.
        Assert.Equal(Player.Red, ((CapturableBuildingInteraction)Save.StrategicMap.Map.GetInteraction(3)).Player);

        MainScene.Press(KeyCode.Escape);
        Assert.True(Shown("SaveButton") && !Shown("LoadButton"));
        MainScene.Click("SaveButton");
        Assert.False(menu.activeSelf);
        Assert.True(File.Exists(SavePath));
        var saved = State();
        // Day 2, Red's turn, hero at (6,5). "Red 100" is the building's owner followed by Gold
        // after one day of ownership.
        Assert.StartsWith("2 Red (6, 5) ", saved);
        Assert.Contains("Red 100", saved);

        // Dropping a squad, moving and ending the day changes several parts of the state, so a
        // successful load has to undo each one.
        Save.GetHeroData(Save.StrategicMap.Map.GetHero(1)).Squads.RemoveAt(0);
        Play(m => m.MoveHero(1, new Vector2Int(2, 5)));
        Play(m => m.EndPlayerTurn());
        Assert.NotEqual(saved, State());
        var view = MainScene.Root.GetComponentsInChildren<StrategicMapView>(true).Single();
        // The hero selected before loading is kept to show that loading replaces the hero object.
        var oldHero = view.SelectedHero;

        MainScene.Press(KeyCode.Escape);
        Assert.True(Shown("LoadButton"));
        MainScene.Click("LoadButton");
        MainScene.Steps(120);
        Assert.False(menu.activeSelf);
        Assert.Equal(saved, State());

        var map = Save.StrategicMap.Map;
        var hero = map.GetHero(1);
        Assert.Same(hero, view.SelectedHero);
        // After loading, the view selects the new hero object, not the one it held before.
        Assert.NotSame(oldHero, hero);
        Assert.Same(map, view.Map.Model);
        Assert.Equal(HexHelper.GetTilePosition(hero.Position), view.Entities[1].Position);
        // Every view key is an entity of the loaded map, and each view has exactly one
        // HexEntityView child.
        Assert.Equal(map.GetEnumerable(true).Select(e => e.Id).Where(view.Entities.ContainsKey).Count(), view.Entities.Count);
        Assert.Equal(view.Entities.Count, view.GetComponentsInChildren<HexEntityView>(true).Length);
        var icons = MainScene.Find<CreatureSquadBar>("CreatureSquadBar").GetComponentsInChildren<CreatureSquadBarIcon>(true);
        // Three squad icons show, matching the squads as saved rather than the one removed
        // afterwards.
        Assert.Equal(3, icons.Count(i => i.gameObject.activeSelf));
        Play(m => m.MoveHero(1, new Vector2Int(7, 5)));
        Assert.Equal(new Vector2Int(7, 5), hero.Position);
        StrategicGameMediator.Instance.EndPlayerTurn();
        MainScene.Steps(5);
        // A day ending after the load opens exactly one day-end window.
        Assert.Single(GameClient.Instance.Canvas.GetComponentsInChildren<DayEndWindow>(true));
        Assert.DoesNotContain("[Exception]", MainScene.Output);
    }

    [Fact]
    public void SaveDuringNoGameIsRefused()
    {
        MainScene.Boot();
        Assert.False(Shown("SaveButton") || Shown("LoadButton"));
        // Invoking onClick directly bypasses the shown-and-interactable check that MainScene.Click
        // makes.
        MainScene.Find<Button>("SaveButton").onClick.Invoke();
        MainScene.Steps(2);
        Assert.False(File.Exists(SavePath));
        Assert.False(GameClient.Instance.IsInitialized());
        Assert.DoesNotContain("[Exception]", MainScene.Output);
    }
}
