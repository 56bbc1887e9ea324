/*
 * Plays whole battles through the running game: MainScene boots it and advances frames, Input
 * receives the mouse position and button, and the results are read back from the battle model, the
 * views, the save and the texts of battle message windows. The static Messages and Windows
 * collections are shared by every test and filled by Step, so EnterBattle clears them first, and
 * test parallelization is off for the assembly. Each test calls EnterBattle, usually places squads
 * with Arrange, then clicks and waits with WaitForRed or WaitForStoryMap before asserting, because
 * moves, attacks and the AI take many frames.
 */
using SOLNEVO;
using SOLNEVO.Strategic;
using SOLNEVO.Tactical;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests;

// Battles started from the story map, played with the mouse against the AI.
public class BattleTests
{
    /// <summary>
    /// Texts of battle message windows in the order they were first seen; Windows remembers which
    /// window instances were already read, so a window that stays open for many frames adds its
    /// text only once.
    /// </summary>
    private static readonly List<string> Messages = new();
    private static readonly HashSet<BattleMessageWindow> Windows = new();

    /// <summary>
    /// Looked up by name on every access, so a test always sees the current view; Battle is the
    /// model that view shows, which the first test proves is not the loaded map asset.
    /// </summary>
    private static TacticalMapView View => MainScene.Find<TacticalMapView>("TacticalMapView");
    private static HexMapModel Battle => View.Map.Model;
    /// <summary>
    /// Read from GameClient's private field _savefile, and Baners from the view's private _baners
    /// dictionary keyed by entity id.
    /// </summary>
    private static Savefile Save => TestData.Get<Savefile>(GameClient.Instance, "_savefile");
    private static HexHeroModel Hero => GameClient.Instance.GetHexMap().Model.GetEnumerable<HexHeroModel>().First();
    private static Dictionary<ulong, HexBanerView> Baners => TestData.Get<Dictionary<ulong, HexBanerView>>(View, "_baners");

    /// <summary>
    /// Advances a single frame at a time and collects the text of each new active
    /// BattleMessageWindow after every frame, so a message shown only briefly is still recorded.
    /// </summary>
    private static void Step(int frames = 1)
    {
        for (int i = 0; i < frames; i++)
        {
            MainScene.Steps(1);
            foreach (var window in GameClient.Instance.Canvas.GetComponentsInChildren<BattleMessageWindow>())
            {
                if (Windows.Add(window)) Messages.Add(window.GetComponentInChildren<TMP_Text>().text);
            }
        }
    }

    /// <summary>
    /// Waits at most 300 frames for InputLock to clear so the pointer is not placed while input is
    /// ignored, and proceeds after that even if still locked; then puts the mouse on the screen
    /// point of the tile's centre and steps one frame so hovering is processed.
    /// </summary>
    private static void Point(Vector2Int tile)
    {
        for (int i = 0; i < 300 && InputLock.IsLock; i++) Step();
        Input.SetMousePosition(Camera.main.WorldToScreenPoint(HexHelper.GetTilePosition(tile)));
        Step();
    }

    /// <summary>
    /// Press and release fall in separate frames, so the game sees the button down for one whole
    /// frame and the release in the next.
    /// </summary>
    private static void Click(Vector2Int tile)
    {
        Point(tile);
        Input.SetMouseButton(0, true);
        Step();
        Input.SetMouseButton(0, false);
        Step();
    }

    /// <summary>
    /// Stops once the game is back on the strategic map, or once it is Red's turn with input
    /// unlocked, or after 3000 frames.
    /// </summary>
    private static void WaitForRed()
    {
        for (int i = 0; i < 3000 && !GameClient.Instance.IsOnStrategicMap() && (TacticalGameMediator.Instance.CurrentPlayer != Player.Red || InputLock.IsLock); i++) Step();
    }

    private static void WaitForStoryMap()
    {
        // Steps until the strategic map is shown with input unlocked (at most 600 frames), then
        // always 60 frames more, during which Step keeps recording messages such as the final
        // result.
        for (int i = 0; i < 600 && !(GameClient.Instance.IsOnStrategicMap() && !InputLock.IsLock); i++) Step();
        Step(60);
    }

    /// <summary>
    /// Squads with ParentSquadId 0 count as groups; the other squads of a group are reached only
    /// through All.
    /// </summary>
    private static List<HexCreatureSquadModel> Groups(Player player) =>
        Battle.GetEnumerable<HexCreatureSquadModel>().Where(s => s.Player == player && s.ParentSquadId == 0).ToList();

    /// <summary>
    /// Matches by the creature's name in HexDatabase and throws if the player has no such group.
    /// </summary>
    private static HexCreatureSquadModel Group(Player player, string creature) =>
        Groups(player).First(s => HexDatabase.Instance.GetCreature(s.Uid).name == creature);

    /// <summary>
    /// Squads of a group as SquadHelper.GetAllSquads fills them; the Red swordsmen give two squads
    /// of five units, as the first test asserts.
    /// </summary>
    private static List<HexCreatureSquadModel> All(HexCreatureSquadModel group)
    {
        var squads = new List<HexCreatureSquadModel>();
        SquadHelper.GetAllSquads(group.Id, Battle, squads);
        return squads;
    }

    private static float Health(HexCreatureSquadModel group) => All(group).Sum(s => s.Health);

    /// <summary>
    /// Tiles use odd-row offset coordinates, so both are converted to axial ones before measuring;
    /// neighbouring tiles give 1, and (2,6) to (7,6) gives 5.
    /// </summary>
    private static int Distance(Vector2Int a, Vector2Int b) => HexHelper.AxialDistance(HexHelper.OddToAxial(a), HexHelper.OddToAxial(b));

    // Arranges the board as a test needs it: each group's squads on its tiles (views following), every tile seen.
    private static void Arrange(params (HexCreatureSquadModel group, Vector2Int[] tiles)[] layout)
    {
        foreach (var (group, tiles) in layout)
        {
            var squads = All(group);
            // tiles[i] goes to squads[i], so each tile array needs at least as many entries as the
            // group has squads.
            for (int i = 0; i < squads.Count; i++)
            {
                // The model and the view are moved separately, and the view directly, so the new
                // positions show without waiting for a tween.
                Battle.MoveEntity(tiles[i], Vector2.zero, squads[i].Id);
                View.Entities[squads[i].Id].Move(tiles[i], Vector2.zero);
            }
        }
        // Every tile is revealed so no arranged squad is hidden by fog, and the obstacle mask is
        // rebuilt after the moves so paths use the new positions.
        for (int x = 0; x < Battle.Width; x++)
            for (int y = 0; y < Battle.Height; y++) Save.TacticalMap.RevealFogOfWar(new Vector2Int(x, y));
        Save.TacticalMap.RefreshObstacleMask();
        Step();
    }

    private static Vector2Int V(int x, int y) => new(x, y);

    private static List<SpriteRenderer> Drawn() =>
        TestData.Get<List<SpriteRenderer>>(typeof(ImmediateSpriteRenderer).GetField("_instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null), "_activeRenderers");

    // Boots Main, starts the story and walks the hero into the battle camp with clicks.
    private static void EnterBattle(Action<HexHeroModel> setUp = null)
    {
        // Boot runs first, then the shared message lists are emptied so texts from an earlier test
        // are not counted.
        MainScene.Boot();
        Messages.Clear();
        Windows.Clear();
        MainScene.Click("PlayButton");
        Step(120);
        // Runs before the hero walks into the camp, so changes made here to the hero's squads or
        // to the camp's enemies shape the battle.
        setUp?.Invoke(Hero);
        foreach (var tile in new[] { new Vector2Int(6, 4), new Vector2Int(8, 3) })
        {
            // Each tile is clicked twice, then frames are stepped while the strategic map stays
            // shown; that wait runs its full 300 frames whenever the map does not change, which
            // lets the hero walk to the first tile before the second is ordered.
            Click(tile);
            Click(tile);
            for (int i = 0; i < 300 && GameClient.Instance.IsOnStrategicMap(); i++) Step();
        }
        WaitForRed();
    }

    // Orders every Red group that still has an action against its nearest enemy, as a player would.
    private static void PlayRedTurn()
    {
        foreach (var group in Groups(Player.Red))
        {
            // The nearest Blue group is measured from each group's own position; a Red group that
            // already acted, or one with no enemy left, is skipped.
            var enemy = Groups(Player.Blue).OrderBy(e => Distance(e.Position, group.Position)).FirstOrDefault();
            if (enemy == null || !group.HasAction) continue;
            // Select the group, then click the enemy; when it is in reach this attacks and uses up
            // the action, and the tile loop below breaks at once.
            Click(group.Position);
            Click(enemy.Position);
            // Out of reach: walk towards the enemy, to the free tile nearest to it (on the group's side) that the group reaches.
            var taken = Battle.GetEnumerable<HexCreatureSquadModel>().Where(s => s.Enabled).Select(s => s.Position).ToHashSet();
            var free = Enumerable.Range(0, Battle.Width).SelectMany(x => Enumerable.Range(0, Battle.Height).Select(y => V(x, y))).Where(t => !taken.Contains(t));
            // Tiles are tried nearest to the enemy first, with ties broken by nearness to the
            // group, until a click uses up the action.
            foreach (var tile in free.OrderBy(t => Distance(t, enemy.Position)).ThenBy(t => Distance(t, group.Position)).ToList())
            {
                if (!group.HasAction) break;
                Click(tile);
            }
            WaitForRed();
            // Leaving the battle mid-turn ends the loop so no clicks land on the strategic map.
            if (GameClient.Instance.IsOnStrategicMap()) return;
        }
        WaitForRed();
    }

    private static void AssertNoExceptions()
    {
        // MainScene.Output holds everything the game logged, so one check covers the whole test.
        Assert.DoesNotContain("[Exception]", MainScene.Output);
        Assert.DoesNotContain("NotImplementedException", MainScene.Output);
    }

    [Fact]
    public void BattleFromTheStoryMapEndsInVictoryAndBackThenTheCreatureFightsTheSameWay()
    {
        EnterBattle();
        Assert.False(GameClient.Instance.IsOnStrategicMap());
        Assert.True(View.gameObject.activeInHierarchy);
        Assert.False(MainScene.Find<StrategicMapView>("StrategicMapView").gameObject.activeInHierarchy);
        // The battle runs on a copy, and the map asset itself must still hold no squads
        // afterwards.
        Assert.NotSame(Resources.Load<HexMap>("Maps/Battle"), View.Map);
        Assert.Empty(Resources.Load<HexMap>("Maps/Battle").Model.GetEnumerable<HexCreatureSquadModel>());
        var areas = Battle.GetEnumerable<HexSpawnAreaModel>().ToList();
        // Each group starts inside its own player's spawn area, and each squad holds between 1 and
        // MaxSoldiersPerHex units.
        foreach (var group in Groups(Player.Red).Concat(Groups(Player.Blue)))
        {
            var area = areas.Single(a => a.Player == group.Player);
            Assert.Contains(group.Position, Enumerable.Range(0, area.Points.Count).Select(area.GetPosition));
            Assert.All(All(group), s => Assert.InRange(s.Units.Count, 1, HexDatabase.Instance.GetCreature(s.Uid).MaxSoldiersPerHex));
        }
        Assert.Equal(new[] { 5, 5 }, All(Group(Player.Red, "Swordsman")).Select(s => s.Units.Count));
        Assert.Equal(3, Groups(Player.Red).Count);
        Assert.Equal(2, Groups(Player.Blue).Count);
        Assert.Equal("Your turn", Messages.First());

        // At most 15 Red turns are played; the loop ends early once the battle returns to the
        // story map.
        for (int turn = 0; turn < 15 && !GameClient.Instance.IsOnStrategicMap(); turn++) PlayRedTurn();
        WaitForStoryMap();
        Assert.Equal("Victory", Messages.Last());
        Assert.True(GameClient.Instance.IsOnStrategicMap());
        Assert.True(MainScene.Find<StrategicMapView>("StrategicMapView").gameObject.activeInHierarchy);
        Assert.False(View.gameObject.activeInHierarchy);
        // Entity 5 is the camp: after victory it is disabled, its view is hidden and its tile is
        // free.
        var camp = GameClient.Instance.GetHexMap().Model.GetEntity(5);
        Assert.False(camp.Enabled);
        Assert.False(MainScene.Find<StrategicMapView>("StrategicMapView").Entities[5].gameObject.activeSelf);
        Assert.True(Save.IsEmpty(camp.Position));
        // The hero keeps all three squads with every unit alive.
        var squads = Save.GetHeroData(Hero).Squads;
        Assert.Equal(3, squads.Count);
        Assert.All(squads, s => Assert.True(s.AliveUnitCount == s.Units.Count && s.Units.Count > 0));

        // A second battle is started from the tile (9,6) after ending the turn, with messages
        // cleared so only the new battle's texts count.
        Messages.Clear();
        MainScene.Click("EndTurnButton");
        WaitForStoryMap();
        var creature = new Vector2Int(9, 6);
        Click(creature);
        Click(creature);
        for (int i = 0; i < 600 && GameClient.Instance.IsOnStrategicMap(); i++) Step();
        WaitForRed();
        Assert.Equal(new[] { "Your turn" }, Messages);
        // Each private delegate field of the two event holders must list every handler only once,
        // so the first battle left no subscriptions that the second one added again.
        foreach (var events in new object[] { TacticalGameMediator.Instance.EventManager.Get<ITacticalEvents>(), TacticalGameMediator.Instance.EventManager.Get<IInteractionEvents>() })
            foreach (var field in events.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
                if (field.GetValue(events) is Delegate handlers)
                    Assert.Equal(handlers.GetInvocationList().Distinct().Count(), handlers.GetInvocationList().Length);
        // The banner count must match exactly, so no banner from the first battle lingers.
        Assert.Equal(Groups(Player.Red).Count + 1, Baners.Count);
        for (int turn = 0; turn < 15 && !GameClient.Instance.IsOnStrategicMap(); turn++) PlayRedTurn();
        WaitForStoryMap();
        Assert.Equal("Victory", Messages.Last());
        Assert.False(GameClient.Instance.GetHexMap().Model.GetEntity(7).Enabled);
        AssertNoExceptions();
    }

    [Fact]
    public void DefeatLeavesTheStoryMapAsItWas()
    {
        List<HexCreatureSquadModel> before = null;
        EnterBattle(hero =>
        {
            // The hero's squad list is replaced before entering, and the same list instance is
            // kept to check after the defeat.
            before = new List<HexCreatureSquadModel> { new(Resources.Load<HexCreature>("Creatures/Swordsman").Uid, 0, Vector2Int.zero, Player.Red, 1, 1) };
            Save.GetHeroData(hero).Squads = before;
        });
        for (int turn = 0; turn < 15 && !GameClient.Instance.IsOnStrategicMap(); turn++) PlayRedTurn();
        WaitForStoryMap();
        Assert.Equal("Defeat", Messages.Last());
        Assert.True(GameClient.Instance.GetHexMap().Model.GetEntity(5).Enabled);
        // After a defeat the hero still holds that very list object, and the camp stays enabled
        // and shown.
        Assert.Same(before, Save.GetHeroData(Hero).Squads);
        Assert.True(MainScene.Find<StrategicMapView>("StrategicMapView").Entities[5].gameObject.activeSelf);
        AssertNoExceptions();
    }

    [Fact]
    public void RedGroupsMoveAttackAndShootByMouseAndTheTurnPassesOnlyWhenAllHaveActed()
    {
        EnterBattle();
        HexCreatureSquadModel swordsmen = Group(Player.Red, "Swordsman"), knights = Group(Player.Red, "Knight"), archers = Group(Player.Red, "Archer");
        HexCreatureSquadModel enemy = Group(Player.Blue, "Swordsman"), enemyArchers = Group(Player.Blue, "Archer");
        Arrange((swordsmen, new[] { V(2, 4), V(2, 5) }), (knights, new[] { V(1, 2) }), (archers, new[] { V(4, 6) }), (enemy, new[] { V(6, 1) }), (enemyArchers, new[] { V(7, 6) }));

        // Selecting a group draws the selection sprite in the next frame.
        Click(swordsmen.Position);
        Step();
        Assert.Contains(Drawn(), r => r.sprite == HexDatabase.Instance.Mask.GetSelectionSprite());
        var view = View.Entities[swordsmen.Id];
        // Positions are taken before the click and right after it; a between value unlike both
        // proves the view moved by a tween rather than a jump.
        var start = view.Position;
        Click(V(4, 4));
        var between = view.Position;
        WaitForRed();
        // Both squads move and keep their offset: (2,4) and (2,5) end on (4,4) and (4,5).
        Assert.Equal(new[] { V(4, 4), V(4, 5) }, All(swordsmen).Select(s => s.Position));
        Assert.Equal((Vector2)HexHelper.GetTilePosition(V(4, 4)), (Vector2)view.Position);
        Assert.True(between != start && between != view.Position, "the view tweens");
        // The group has spent its action, yet the turn stays with Red because the other groups
        // have not acted.
        Assert.False(swordsmen.HasAction);
        Assert.Equal(Player.Red, TacticalGameMediator.Instance.CurrentPlayer);

        var health = Health(enemy);
        Click(knights.Position);
        Click(enemy.Position);
        WaitForRed();
        // The knights charge: they end next to the enemy after at least MinChargeSteps steps,
        // dealing 40 to 50 damage.
        Assert.Equal(1, Distance(knights.Position, enemy.Position));
        Assert.True(knights.StepsMoved >= ((HexCavalryCreature)HexDatabase.Instance.GetCreature(knights.Uid)).MinChargeSteps);
        Assert.InRange(health - Health(enemy), 40, 50);
        Assert.Equal(Player.Red, TacticalGameMediator.Instance.CurrentPlayer);

        health = Health(enemyArchers);
        Click(archers.Position);
        Click(enemyArchers.Position);
        // After the last Red group acts the turn passes to Blue within 300 frames.
        for (int i = 0; i < 300 && TacticalGameMediator.Instance.CurrentPlayer == Player.Red; i++) Step();
        // The archers shoot from where they stand and do not move.
        Assert.Equal(V(4, 6), archers.Position);
        Assert.InRange(health - Health(enemyArchers), 15, 30);
        Assert.Equal(Player.Blue, TacticalGameMediator.Instance.CurrentPlayer);
        Assert.Equal("Enemy turn", Messages.Last());
        AssertNoExceptions();
    }

    [Fact]
    public void EnemyTurnMovesEachBlueGroupTowardsRedAndAttacksThenRedPlaysAgain()
    {
        EnterBattle();
        HexCreatureSquadModel swordsmen = Group(Player.Red, "Swordsman"), knights = Group(Player.Red, "Knight"), archers = Group(Player.Red, "Archer");
        HexCreatureSquadModel enemy = Group(Player.Blue, "Swordsman"), enemyArchers = Group(Player.Blue, "Archer");
        Arrange((swordsmen, new[] { V(2, 3), V(2, 4) }), (knights, new[] { V(1, 0) }), (archers, new[] { V(1, 7) }), (enemy, new[] { V(6, 3) }), (enemyArchers, new[] { V(7, 6) }));
        var before = Groups(Player.Red).Sum(Health);
        // Each Red group only moves, without attacking, so the turn passes to Blue untouched.
        foreach (var (group, tile) in new[] { (knights, V(2, 0)), (archers, V(2, 7)), (swordsmen, V(1, 3)) })
        {
            Click(group.Position);
            Click(tile);
            WaitForRed();
        }
        for (int i = 0; i < 600 && TacticalGameMediator.Instance.CurrentPlayer == Player.Blue || InputLock.IsLock; i++) Step();
        Assert.Contains("Enemy turn", Messages);
        Assert.Equal("Your turn", Messages.Last());
        Assert.Equal(Player.Red, TacticalGameMediator.Instance.CurrentPlayer);
        Assert.All(Groups(Player.Red), g => Assert.True(g.HasAction));
        // The Blue swordsmen end next to a Red squad, the Blue archers within three tiles, and Red
        // loses at least 20 health.
        Assert.Equal(1, Groups(Player.Red).SelectMany(All).Min(s => Distance(s.Position, enemy.Position)));
        Assert.True(Groups(Player.Red).SelectMany(All).Min(s => Distance(s.Position, enemyArchers.Position)) <= 3);
        Assert.True(Groups(Player.Red).Sum(Health) <= before - 20);
        AssertNoExceptions();

        // With no enemy left the AI has no task.
        foreach (var squad in Groups(Player.Red).SelectMany(All)) squad.Enabled = false;
        // A fresh Blue AI on the tactical map, after every Red squad has been disabled.
        var ai = new TacticalAIController(Save.TacticalMap, Player.Blue);
        ai.PrepareTaskQueue();
        Assert.Null(ai.GetNextTask());
    }

    [Fact]
    public void GroupReachesWhatAnyOfItsSquadsReaches()
    {
        EnterBattle();
        HexCreatureSquadModel swordsmen = Group(Player.Red, "Swordsman"), enemy = Group(Player.Blue, "Swordsman");
        // The enemy is five tiles from the first squad, within its reach and attack, and six from the second.
        Arrange((swordsmen, new[] { V(2, 5), V(2, 6) }), (Group(Player.Red, "Knight"), new[] { V(8, 7) }), (Group(Player.Red, "Archer"), new[] { V(7, 7) }),
            (enemy, new[] { V(2, 0) }), (Group(Player.Blue, "Archer"), new[] { V(8, 0) }));
        var health = Health(enemy);
        Click(swordsmen.Position);
        Click(enemy.Position);
        WaitForRed();
        Assert.True(Health(enemy) < health);
        // At least one squad of the group ends next to the enemy.
        Assert.Equal(1, All(swordsmen).Min(s => Distance(s.Position, enemy.Position)));
        AssertNoExceptions();
    }

    [Fact]
    public void MeleeDamageSpreadsOverUnitsKillsThemAndTheGroupRegroups()
    {
        // The camp's first enemy entry gets _count 10 before the battle, giving the Blue swordsmen
        // two squads.
        EnterBattle(hero => TestData.Set(((StartBattleInteraction)((HexInteractableEntityModel)GameClient.Instance.GetHexMap().Model.GetEntity(5)).Interaction).Enemies[0], ("_count", 10)));
        var knights = Group(Player.Red, "Knight");
        var enemy = All(Group(Player.Blue, "Swordsman"));
        Assert.Equal(2, enemy.Count);
        // enemy[0] leads its group, so both of its squads are placed, on (5,2) and (7,2).
        Arrange((knights, new[] { V(4, 2) }), (Group(Player.Red, "Swordsman"), new[] { V(1, 5), V(1, 6) }), (Group(Player.Red, "Archer"), new[] { V(2, 7) }),
            (enemy[0], new[] { V(5, 2), V(7, 2) }), (Group(Player.Blue, "Archer"), new[] { V(8, 7) }));

        Click(knights.Position);
        Click(enemy[0].Position);
        WaitForRed();
        // Units have 10 health each (the 0 or 10 check below shows it), so the ten units start at
        // 100 and 100 minus the group's health is the damage taken.
        Assert.InRange(100 - Health(enemy[0]), 25, 32);
        Assert.True(enemy.Sum(s => s.Units.Count(u => u.Health < 10)) > 1, "the damage is spread over the units");
        // The other squad is not hit; when the hit kills two units it gives one living unit for a dead one.
        Assert.All(enemy[1].Units, u => Assert.Contains(u.Health, new[] { 0f, 10f }));

        // A second melee attack is ordered on the mediator directly, bypassing the mouse.
        TacticalGameMediator.Instance.AttackSquadsMelee(knights.Id, enemy[0].Id);
        WaitForRed();
        Assert.InRange(100 - Health(enemy[0]), 50, 63);
        Assert.True(enemy.Sum(s => s.AliveUnitCount) <= 8, "the hits kill units");
        // After regrouping the living units of the two squads differ by at most one.
        Assert.InRange(enemy[0].AliveUnitCount - enemy[1].AliveUnitCount, -1, 1);
        Assert.All(enemy, s => Assert.True(s.Enabled));
        // The knights lose no units in either attack.
        Assert.Equal(5, knights.AliveUnitCount);
        AssertNoExceptions();
    }

    [Fact]
    public void GroupSurrendersOnlyWhenNoUnitIsAliveAndTheBattleEndsOnlyWhenOnePlayerIsLeft()
    {
        EnterBattle();
        HexCreatureSquadModel knights = Group(Player.Red, "Knight"), archers = Group(Player.Red, "Archer");
        HexCreatureSquadModel enemy = Group(Player.Blue, "Swordsman"), enemyArchers = Group(Player.Blue, "Archer");
        Arrange((knights, new[] { V(4, 2) }), (Group(Player.Red, "Swordsman"), new[] { V(1, 5), V(1, 6) }), (archers, new[] { V(3, 6) }),
            (enemy, new[] { V(5, 2) }), (enemyArchers, new[] { V(6, 6) }));

        Click(archers.Position);
        Click(enemyArchers.Position);
        WaitForRed();
        Assert.True(enemyArchers.Enabled && enemyArchers.AliveUnitCount > 0);
        // The second volley is ordered on the mediator directly; it leaves the archers with no
        // living unit.
        TacticalGameMediator.Instance.AttackSquadsRanged(archers.Id, enemyArchers.Id);
        WaitForRed();
        Assert.Equal(0, enemyArchers.AliveUnitCount);
        // A group with no living unit is disabled, its view and banner are removed and its tile
        // freed, while the battle goes on.
        Assert.False(enemyArchers.Enabled);
        Assert.False(View.Entities.ContainsKey(enemyArchers.Id) || Baners.ContainsKey(enemyArchers.Id));
        Assert.True(Save.IsEmpty(V(6, 6)));
        Assert.True(View.gameObject.activeInHierarchy);
        Assert.DoesNotContain("Victory", Messages);

        // The first melee attack alone must not end the battle; the second defeats the last Blue
        // group and brings victory.
        TacticalGameMediator.Instance.AttackSquadsMelee(knights.Id, enemy.Id);
        WaitForRed();
        Assert.DoesNotContain("Victory", Messages);
        TacticalGameMediator.Instance.AttackSquadsMelee(knights.Id, enemy.Id);
        WaitForStoryMap();
        Assert.Equal("Victory", Messages.Last());
        Assert.True(GameClient.Instance.IsOnStrategicMap());
        AssertNoExceptions();
    }

    [Fact]
    public void FogLiftsAndEnemyBannersActivateAsSquadsComeIntoView()
    {
        EnterBattle(hero => Save.GetHeroData(hero).Squads = new List<HexCreatureSquadModel> { new(Resources.Load<HexCreature>("Creatures/Swordsman").Uid, 0, Vector2Int.zero, Player.Red, 5, 10) });
        var red = Groups(Player.Red).Single();
        var enemy = Group(Player.Blue, "Swordsman");
        // Index i maps to the tile x = i % Width, y = i / Width; the chosen tile is the nearest
        // one with nonzero terrain that Red cannot see.
        var hidden = Enumerable.Range(0, Battle.Width * Battle.Height).Select(i => V(i % Battle.Width, i / Battle.Width))
            .Where(p => Battle.GetTerrainTile(p) != 0 && !TacticalGameMediator.Instance.IsVisible(p)).OrderBy(p => Distance(p, red.Position)).First();
        // The enemy is moved there and its banner turned off, as if it had never been seen.
        Battle.MoveEntity(hidden, Vector2.zero, enemy.Id);
        View.Entities[enemy.Id].Move(hidden, Vector2.zero);
        Save.TacticalMap.RefreshObstacleMask();
        Baners[enemy.Id].gameObject.SetActive(false);
        Step();

        // Moving Red towards the hidden tile must reveal it and turn the enemy banner back on.
        Click(red.Position);
        Click(hidden);
        for (int i = 0; i < 300 && TacticalGameMediator.Instance.CurrentPlayer == Player.Red; i++) Step();
        Assert.True(TacticalGameMediator.Instance.IsVisible(hidden));
        Assert.True(Baners[enemy.Id].gameObject.activeSelf);
        AssertNoExceptions();
    }

    [Fact]
    public void ArcherAreaAttackRadiusGrowsWithDistanceAndDraggingPlacesSquadsByHand()
    {
        EnterBattle();
        HexCreatureSquadModel swordsmen = Group(Player.Red, "Swordsman"), archers = Group(Player.Red, "Archer");
        HexCreatureSquadModel enemy = Group(Player.Blue, "Swordsman"), enemyArchers = Group(Player.Blue, "Archer");
        Arrange((swordsmen, new[] { V(1, 3), V(1, 4) }), (Group(Player.Red, "Knight"), new[] { V(1, 0) }), (archers, new[] { V(2, 6) }),
            (enemyArchers, new[] { V(6, 6) }), (enemy, new[] { V(7, 6) }));

        // With the archers selected, hovering a target paints the area in green: (7,6) lies 5
        // tiles away and gives 19 tiles, a radius of 2 (1 + 6 + 12), while (6,6) lies 4 away and
        // gives 7, a radius of 1.
        Click(archers.Position);
        Point(enemy.Position);
        Assert.Equal(19, Drawn().Count(r => r.color == Color.green));
        Point(enemyArchers.Position);
        Assert.Equal(7, Drawn().Count(r => r.color == Color.green));
        float archersHealth = Health(enemyArchers), health = Health(enemy);
        Click(enemyArchers.Position);
        WaitForRed();
        // One area shot hurts both Blue groups, and the archers stay on their tile.
        Assert.True(Health(enemyArchers) < archersHealth && Health(enemy) < health);
        Assert.Equal(V(2, 6), archers.Position);

        Click(swordsmen.Position);
        // Pressing on (3,3), moving to (4,3) with the button held and releasing places the two
        // squads on those tiles, compared after sorting by x.
        Point(V(3, 3));
        Input.SetMouseButton(0, true);
        Step();
        Point(V(4, 3));
        Step();
        Input.SetMouseButton(0, false);
        Step();
        WaitForRed();
        Assert.Equal(new[] { V(3, 3), V(4, 3) }, All(swordsmen).Select(s => s.Position).OrderBy(p => p.x));
        AssertNoExceptions();
    }
}
