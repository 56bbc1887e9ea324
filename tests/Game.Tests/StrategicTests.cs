/*
 * Plays the story map through the booted Main prefab as a user would. Helpers click tiles through
 * the main camera, wait for InputLock to release, and read which path sprites the selection logic
 * has drawn. The tests cover starting a game, previewing and walking paths, day and turn changes,
 * which events the map view listens to, and interactions with the map's sign, mine, shrine and
 * proximity trigger. They also cover global triggers and dialog choices. Tile positions, entity
 * ids and step counts in the asserts come from the story map's layout.
 */
using SOLNEVO;
using SOLNEVO.Strategic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests;

public class StrategicTests
{
    private static StrategicMapView View => MainScene.Find<StrategicMapView>("StrategicMapView");
    private static HexMapModel Map => GameClient.Instance.GetHexMap().Model;
    private static HexHeroModel Hero => Map.GetHero(1);
    private static Savefile Save => TestData.Get<Savefile>(GameClient.Instance, "_savefile");
    private static IStrategicGameMediator Mediator => StrategicGameMediator.Instance;
    private static Vector2Int V(int x, int y) => new(x, y);
    private static bool Playing(string preset) => MainScene.IsPlaying(HexDatabase.Instance.GetAudioPreset(preset));
    private static DialogWindow Dialog => GameClient.Instance.Canvas.GetComponentInChildren<DialogWindow>();

    private static void Wait()
    {
        // Waits at most 900 frames for the lock to release, then two more frames.
        for (int i = 0; i < 900 && InputLock.IsLock; i++) MainScene.Steps(1);
        MainScene.Steps(2);
    }

    private static void Play()
    {
        // Puts the mouse at the screen centre before Play is clicked.
        Input.SetMousePosition(new Vector3(Screen.width / 2f, Screen.height / 2f));
        MainScene.Click("PlayButton");
        Wait();
    }

    private static void NewGame()
    {
        MainScene.Boot();
        Play();
    }

    private static void EndTurn()
    {
        MainScene.Click("EndTurnButton");
        Wait();
    }

    // The mouse on the tile, the button down one frame and up the next, as ControlHandler reads a click.
    private static void ClickTile(Vector2Int tile, int button = 0)
    {
        Input.SetMousePosition(Camera.main.WorldToScreenPoint(HexHelper.GetTilePosition(tile)));
        MainScene.Steps(1);
        Input.SetMouseButton(button, true);
        MainScene.Steps(1);
        // Button 0 is the left mouse button and 1 the right.
        Input.SetMouseButton(button, false);
        MainScene.Steps(1);
    }

    private static void Until(Func<bool> condition)
    {
        // Gives up after 300 frames without failing, leaving the failure to the caller's assert.
        for (int i = 0; i < 300 && !condition(); i++) MainScene.Steps(1);
    }

    private static void WalkTo(Vector2Int tile)
    {
        // The first click on a tile previews the path and a second click on it walks.
        ClickTile(tile);
        ClickTile(tile);
        Wait();
    }

    /// <summary>
    /// Names the view field holding each drawn path sprite, in path order. The result is empty when
    /// there is no selection logic, and Single throws if a sprite matches no field.
    /// </summary>
    private static string[] Path()
    {
        var logic = TestData.Get<object>(View, "_selectionLogic");
        var sprites = new[] { "_greenDot", "_greenCross", "_redDot", "_redCross" };
        return logic == null ? Array.Empty<string>() : TestData.Get<List<SpriteRenderer>>(logic, "_pathRenderers")
            .Select(r => sprites.Single(s => TestData.Get<Sprite>(View, s) == r.sprite)).ToArray();
    }

    private static void AssertNoExceptions() => Assert.DoesNotContain("[Exception]", MainScene.Output);

    [Fact]
    public void PlayStartsDayOneOnACopyOfTheStoryWithTheHeroSelectedAndSeen()
    {
        MainScene.Boot();
        var story = Resources.Load<HexMap>("Maps/Story");
        var asset = JsonUtility.ToJson(story);
        Play();

        Assert.False(MainScene.Find<Canvas>("MainMenu").gameObject.activeSelf);
        Assert.NotSame(story, GameClient.Instance.GetHexMap());
        Assert.Equal(asset, JsonUtility.ToJson(story));
        Assert.True(View.gameObject.activeInHierarchy && MainScene.Find<FogOfWarView>("FogOfWar").gameObject.activeInHierarchy);
        // Day one, Red to play, ten steps.
        Assert.Equal((1, Player.Red, 10), (Save.Day, Save.Player, Hero.StepsLeft));
        Assert.Same(Hero, View.SelectedHero);
        // Compared as Vector2, so the camera's z does not count.
        Vector2 camera = Camera.main.transform.position, tile = HexHelper.GetTilePosition(Hero.Position);
        Assert.Equal(tile, camera);
        Assert.True(Save.StrategicMap.IsVisible(V(7, 5)) && Save.StrategicMap.IsVisible(V(2, 0)));
        Assert.False(Save.StrategicMap.IsVisible(V(8, 5)));
        Assert.True(View.TerrainView.Bounds.size.x > 10);
        // Every entity except proximity triggers gets a view, with ids in ascending order.
        Assert.Equal(Map.GetEnumerable().Where(e => e is not HexProximityTriggerModel).Select(e => e.Id), View.Entities.Keys.Order());
        var icons = MainScene.Find<CreatureSquadBar>("CreatureSquadBar").GetComponentsInChildren<CreatureSquadBarIcon>();
        Assert.Equal(Save.GetHeroData(Hero).Squads.Count, icons.Length);
        Assert.True(MainScene.Find<Button>("EndTurnButton").IsInteractable());
        // The ambience is not yet playing right after Play, and is playing 120 frames later.
        Assert.False(Playing("GrassAmbience"));
        MainScene.Steps(120);
        Assert.True(Playing("GrassAmbience"));
        AssertNoExceptions();
    }

    [Fact]
    public void ClickedTileShowsThePathAndASecondClickWalksItStepByStep()
    {
        NewGame();
        // Both the hidden tile and the rock are clicked twice. Neither draws a path or moves the
        // hero.
        foreach (var hiddenOrRock in new[] { V(9, 5), V(9, 5), V(5, 2), V(5, 2) }) ClickTile(hiddenOrRock);
        Wait();
        Assert.Empty(Path());
        Assert.Equal(V(2, 5), Hero.Position);

        ClickTile(V(6, 5));
        // Three dots for the tiles passed and a cross on the target. A right click clears the
        // preview.
        Assert.Equal(new[] { "_greenDot", "_greenDot", "_greenDot", "_greenCross" }, Path());
        ClickTile(V(6, 5), 1);
        Assert.Empty(Path());

        ClickTile(V(6, 5));
        ClickTile(V(6, 5));
        MainScene.Steps(4);
        var heroView = View.Entities[1].transform.position;
        Assert.True(InputLock.IsLock && Playing("HeroMoveDefaultSfx"));
        // Four frames into the walk, the hero's view is between its start tile and the next one.
        Assert.InRange(heroView.x, HexHelper.GetTilePosition(V(2, 5)).x + 0.01f, HexHelper.GetTilePosition(V(3, 5)).x - 0.01f);
        // Return cuts the walk short at the next tile, which costs one step: ten becomes nine.
        MainScene.Press(KeyCode.Return);
        Wait();
        Assert.Equal((V(3, 5), 9), (Hero.Position, Hero.StepsLeft));

        WalkTo(V(6, 5));
        // Three more tiles leave six steps.
        Assert.Equal((V(6, 5), 6), (Hero.Position, Hero.StepsLeft));
        Assert.True(Save.StrategicMap.IsVisible(V(8, 0)));
        ClickTile(V(8, 0));
        // The path to (8,0) is longer than six steps: green marks the part reachable today and red
        // the rest. The walk stops at (7,2) with no steps left.
        Assert.Equal(new[] { "_greenDot", "_greenDot", "_greenDot", "_redDot", "_redCross" }, Path());
        ClickTile(V(8, 0));
        Wait();
        Assert.Equal((V(7, 2), 0), (Hero.Position, Hero.StepsLeft));
        Assert.Equal(HexHelper.GetTilePosition(V(7, 2)), View.Entities[1].transform.position);
        AssertNoExceptions();
    }

    [Fact]
    public void EndTurnShowsTheNextDayResetsStepsAndGivesTheTurnBack()
    {
        NewGame();
        WalkTo(V(4, 5));
        MainScene.Click("EndTurnButton");
        MainScene.Steps(2);
        var window = GameClient.Instance.Canvas.GetComponentInChildren<DayEndWindow>();
        // While the window is up, it shows day 2 and the hero's steps are back to 10.
        Assert.Equal("2", TestData.Get<TMP_Text>(window, "_dayText").text);
        Assert.True(Playing("NewDaySfx"));
        Assert.Equal((2, 10), (Save.Day, Hero.StepsLeft));
        MainScene.Steps(150);
        // Unity's == reports a destroyed object as null, so this checks that the window is gone.
        Assert.True(window == null);
        Wait();
        Assert.Equal(Player.Red, Save.Player);
        Assert.True(MainScene.Find<Button>("EndTurnButton").IsInteractable());

        // Jumping the day to 6 and then 27 before ending the turn makes the next day play the week
        // sound and then the month sound.
        foreach (var (day, sound) in new[] { (6, "NewWeekSfx"), (27, "NewMonthSfx") })
        {
            Save.Day = day;
            EndTurn();
            Assert.True(Playing(sound));
        }
        AssertNoExceptions();
    }

    [Fact]
    public void TurnsPassThroughThePlayersOwningHeroes()
    {
        NewGame();
        // A second hero for Green gives two players. The expected order shows the day advancing
        // only after Green's turn ends.
        TestData.Set(Map.GetHero(Map.PlaceHero(V(0, 0), Hero.Uid)), ("_player", Player.Green));
        var turns = new List<string>();
        var events = Mediator.EventManager.Get<IStrategicEvents>();
        events.OnEndTurn += p => turns.Add("end " + p);
        events.OnStartTurn += p => turns.Add("start " + p);
        events.OnStartDay += d => turns.Add("day " + d);
        EndTurn();
        Assert.Equal(new[] { "end Red", "start Green", "end Green", "day 2", "start Red" }, turns);
        AssertNoExceptions();
    }

    [Fact]
    public void GameAndTurnsStartWithNoHeroSelectedWhenThePlayerHasNone()
    {
        MainScene.Boot();
        var map = UnityEngine.Object.Instantiate(Resources.Load<HexMap>("Maps/Story"));
        // Hero 1 is handed to Green, so the game opens on Green's turn with no hero to select.
        TestData.Set(map.Model.GetHero(1), ("_player", Player.Green));
        GameClient.Instance.InitializeWithMap(map);
        Wait();
        Assert.Equal(Player.Green, Save.Player);
        Assert.Null(View.SelectedHero);
        AssertNoExceptions();
    }

    [Fact]
    public void MapViewHearsOnlyTheEventsItWasLastSetWith()
    {
        NewGame();
        var events = Mediator.EventManager.Get<MapEvents>();
        // After the view is given a new MapEvents, an event raised on the old one leaves the
        // hero's view active.
        View.SetMap(GameClient.Instance.GetHexMap(), new MapEvents(), Mediator.Locker);
        events.CallOnEntitySetActive(1, false);
        Assert.True(View.Entities[1].gameObject.activeSelf);
        AssertNoExceptions();
    }

    [Fact]
    public void SignOpensItsMessageAndHoldsTheGameUntilItsButtonIsClicked()
    {
        NewGame();
        ClickTile(V(4, 4));
        ClickTile(V(4, 4));
        // Until stops as soon as the dialog exists, so its text is read on the frame it appears.
        Until(() => Dialog != null);
        Assert.Contains("The road east leads to the old mine.", Dialog.GetComponentsInChildren<TMP_Text>().Select(t => t.text));
        Assert.True(MainScene.IsPlaying(Resources.Load<AudioPreset>("Audio/InteractSfx")));
        MainScene.Steps(60);
        // Sixty frames later the dialog is still open and input is still locked, so only the
        // button closes it.
        Assert.True(InputLock.IsLock && Dialog != null);
        MainScene.Click("SkipButton");
        Wait();
        Assert.False(InputLock.IsLock);
        Assert.Null(Dialog);

        // A Space press afterwards brings a dialog back.
        MainScene.Press(KeyCode.Space);
        MainScene.Steps(2);
        Assert.NotNull(Dialog);
        AssertNoExceptions();
    }

    [Fact]
    public void CapturedMineAddsItsGoldEachFollowingDay()
    {
        NewGame();
        var changed = new List<ulong>();
        Mediator.EventManager.Get<IMapEvents>().OnEntityChange += e => changed.Add(e.Id);
        EndTurn();
        // Ending a turn before the capture leaves Gold at 0.
        Assert.Equal(0, Mediator.Variables.GetInt("Gold"));

        WalkTo(V(6, 7));
        Assert.Equal(Player.Red, ((CapturableBuildingInteraction)Map.GetObject(3).Interaction).Player);
        // The capture changes exactly one entity, object 3.
        Assert.Equal(new[] { 3ul }, changed);
        EndTurn();
        // Each day that follows adds 100 Gold.
        Assert.Equal(100, Mediator.Variables.GetInt("Gold"));
        EndTurn();
        Assert.Equal(200, Mediator.Variables.GetInt("Gold"));
        AssertNoExceptions();
    }

    [Fact]
    public void ShrineRunsItsGraphFromStartAlongTheCheckedPortToTheEnd()
    {
        NewGame();
        var changes = new List<string>();
        Mediator.EventManager.Get<IMapEvents>().OnBoolVariableChange += (name, value) => changes.Add($"{name}={value}");
        // Object 4's graph is kept so the test can check it runs to the end on both visits.
        var graph = ((ActionInteraction)Map.GetObject(4).Interaction).Graph;

        WalkTo(V(4, 7));
        Assert.True(Mediator.Variables.GetBool("ShrineVisited"));
        Assert.Equal(new[] { "ShrineVisited=True" }, changes);
        Assert.Null(graph.CurrentNodeGuid);

        WalkTo(V(4, 7));
        // The second visit changes no variable, and the graph still ends with no current node.
        Assert.Single(changes);
        Assert.Null(graph.CurrentNodeGuid);
        AssertNoExceptions();
    }

    [Fact]
    public void ProximityTriggerSpeaksTheFirstTimeTheHeroComesWithinRange()
    {
        NewGame();
        WalkTo(V(6, 5));
        // Reaching (8,6) on day one does not fire the trigger.
        WalkTo(V(8, 6));
        Assert.Equal(V(8, 6), Hero.Position);
        Assert.Null(Dialog);
        EndTurn();
        // After the turn, walking to (8,7) shows the trigger's message.
        WalkTo(V(8, 7));
        Assert.Contains("You feel watched from the dunes.", Dialog.GetComponentsInChildren<TMP_Text>().Select(t => t.text));
        MainScene.Click("SkipButton");
        Wait();
        // Coming back within range at (9,7) does not show it again.
        WalkTo(V(9, 7));
        Assert.Equal(V(9, 7), Hero.Position);
        Assert.Null(Dialog);
        AssertNoExceptions();
    }

    [Fact]
    public void GlobalTriggersRunAtEachTurnSwitch()
    {
        NewGame();
        // Already set when the game starts. After it is cleared, a single turn switch sets it
        // again.
        Assert.True(Mediator.Variables.GetBool("TurnSeen"));
        Mediator.Variables.SetBool("TurnSeen", false);
        EndTurn();
        Assert.True(Mediator.Variables.GetBool("TurnSeen"));
        AssertNoExceptions();
    }

    /// <summary>
    /// A dialog source with two choices and no character or background. Skip and SelectChoice do
    /// nothing here, so the picked index arrives only through the callback given to Create.
    /// </summary>
    private class Toll : IDialogChoicesForView
    {
        public LocalizedString Message { get; } = new("Messages", "Pay the toll?");
        public HexCharacter Character => null;
        public HexBackground Background => null;
        public IReadOnlyList<ChoiceLineData> Choices { get; } = new[] { "Pay", "Refuse" }
            .Select(t => TestData.Set(new ChoiceLineData(), ("_text", new LocalizedString("Messages", t)))).ToList();
        public void Skip() { }
        public void SelectChoice(int index) { }
    }

    [Fact]
    public void DialogShowsChoicesAsButtonsAndAnswersTheClickedIndex()
    {
        MainScene.Boot();
        var picked = -1;
        var choices = new Toll();
        // The same object serves as both of Create's dialog arguments, and the callback records
        // the index of the clicked choice.
        DialogWindow.Create(GameClient.Instance.Canvas.transform, choices, choices, i => picked = i);
        MainScene.Steps(1);
        var buttons = Dialog.GetComponentsInChildren<Button>().Where(b => b.IsActive()).ToArray();
        Assert.Equal(new[] { "Pay", "Refuse" }, buttons.Select(b => b.GetComponentInChildren<TMP_Text>().text));
        Assert.Contains("Pay the toll?", Dialog.GetComponentsInChildren<TMP_Text>().Select(t => t.text));
        buttons[1].OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        MainScene.Steps(1);
        // Clicking the second button reports index 1 and closes the dialog.
        Assert.Equal(1, picked);
        Assert.Null(Dialog);
        AssertNoExceptions();
    }
}
