/*
 * Checks the map rules that run without a scene. HexObjectMaskHelper packs an object type with six
 * entry and six exit flags, and the pathfinding helpers work on a tiny 3x2 grid. HexVariablesModel
 * looks variables up by name and by id, and HexTerrainOverrides normalizes its weights. The last
 * test builds a global trigger graph and runs it through a GameController. Grids are flat arrays
 * in row-major order, x + y·width, so index 1 is (1,0) and index 4 is (1,1). Path costs come back
 * cumulative, starting at 0 on the start tile.
 */
using SOLNEVO;
using SOLNEVO.Tactical;
using UnityEngine;
using Xunit;

namespace Game.Tests;

public class MapRulesTests
{
    public MapRulesTests() => EngineLoop.Reset();

    [Fact]
    public void ObjectMaskKeepsTypeAndEnterExitTileData()
    {
        var mask = (int)HexObjectMask.Visitable;
        // A plain Visitable mask starts with no entry or exit flags.
        Assert.True(HexObjectMaskHelper.IsTileDataEmpty(mask));
        // The third argument selects entry (true) or exit (false) flags, and the fourth sets or
        // clears one. Here entry 4 and exit 1 are set, and the type bits are left unchanged.
        mask = HexObjectMaskHelper.ModifyTilesData(4, mask, true, true);
        mask = HexObjectMaskHelper.ModifyTilesData(1, mask, false, true);
        Assert.Equal(HexObjectMask.Visitable, HexObjectMaskHelper.GetType(mask));
        Assert.Equal(new[] { false, false, false, false, true, false }, HexObjectMaskHelper.GetTilesData(mask, true));
        Assert.Equal(new[] { false, true, false, false, false, false }, HexObjectMaskHelper.GetTilesData(mask, false));
        // Clearing entry 4 again leaves no entry flag set.
        Assert.All(HexObjectMaskHelper.GetTilesData(HexObjectMaskHelper.ModifyTilesData(4, mask, true, false), true), Assert.False);

        // Visitable by default enters and leaves on four sides; block-visitable enters on all six and never leaves.
        var visitable = HexObjectMaskHelper.GetDefaultTileData((int)HexObjectMask.Visitable);
        // By default, entries 0, 1, 2 and 5 are open, and the next assert shows the exits match.
        Assert.Equal(new[] { true, true, true, false, false, true }, HexObjectMaskHelper.GetTilesData(visitable, true));
        Assert.Equal(HexObjectMaskHelper.GetTilesData(visitable, true), HexObjectMaskHelper.GetTilesData(visitable, false));
        var blockVisitable = HexObjectMaskHelper.GetDefaultTileData((int)HexObjectMask.BlockVisitable);
        Assert.All(HexObjectMaskHelper.GetTilesData(blockVisitable, true), Assert.True);
        Assert.All(HexObjectMaskHelper.GetTilesData(blockVisitable, false), Assert.False);
        // Blocked gets no tile data by default, so its mask equals the bare type.
        Assert.Equal((int)HexObjectMask.Blocked, HexObjectMaskHelper.GetDefaultTileData((int)HexObjectMask.Blocked));

        // Cycling goes from Visitable to BlockVisitable, and from BlockVisitable to Empty, even
        // with default tile data set.
        Assert.Equal((int)HexObjectMask.Empty, HexObjectMaskHelper.SwitchMaskModeToNext(blockVisitable));
        Assert.Equal((int)HexObjectMask.BlockVisitable, HexObjectMaskHelper.SwitchMaskModeToNext(visitable));
    }

    // A 3x2 map: the straight way (0,0)-(1,0)-(2,0) crosses a tile costing 9, the way round over row 1 costs 1 a tile.
    private static readonly Vector2Int Size = new(3, 2);
    /// <summary>
    /// Row-major: index 1 is (1,0) costing 9, and indices 3 to 5 are row 1.
    /// </summary>
    private static readonly byte[] Costs = { 1, 9, 1, 1, 1, 1 };

    /// <summary>
    /// Runs from (0,0) to (2,0) and projects each step to position and cumulative cost. A null
    /// result stays null.
    /// </summary>
    private static List<(Vector2Int, int)> Path(bool[] obstacles, int[] interactions, List<Vector2Int> ignore = null) =>
        PathfindingHelper.FindPath(new Vector2Int(0, 0), new Vector2Int(2, 0), obstacles, Costs, interactions, Size, ignore)
            ?.Select(p => (p.pos, p.cost)).ToList();

    [Fact]
    public void PathTakesTheCheapestWayThroughOpenEntries()
    {
        var open = new bool[6];
        var noObjects = new int[6];
        var around = new List<(Vector2Int, int)> { (new(0, 0), 0), (new(0, 1), 1), (new(1, 1), 2), (new(2, 0), 3) };
        var straight = new List<(Vector2Int, int)> { (new(0, 0), 0), (new(1, 0), 9), (new(2, 0), 10) };
        // The way round costs 1 + 1 + 1 = 3, against 9 + 1 = 10 straight across.
        Assert.Equal(around, Path(open, noObjects));

        var blockedRound = new[] { false, false, false, false, true, false };
        // Index 4 is (1,1), so blocking it forces the straight way.
        Assert.Equal(straight, Path(blockedRound, noObjects));
        // Listing (1,1) as ignored lets the path cross that obstacle again.
        Assert.Equal(around, Path(blockedRound, noObjects, new List<Vector2Int> { new(1, 1) }));
        // Blocking both (1,0) and (1,1) leaves no way through, so the result is null.
        Assert.Null(Path(new[] { false, true, false, false, true, false }, noObjects));
        // A target at x = 3 is outside the 3-wide map, so no path is returned.
        Assert.Null(PathfindingHelper.FindPath(new(0, 0), new(3, 0), open, Costs, noObjects, Size));

        // The target only lets heroes in from the west (entry bit 5): the way round would enter from the north-west.
        var westOnly = new int[6];
        // Only entry 5 is set on the target, (2,0), so the cheaper way round, costing 3, is
        // refused and the 10-cost straight path is taken.
        westOnly[2] = HexObjectMaskHelper.ModifyTilesData(5, (int)HexObjectMask.Visitable, true, true);
        Assert.Equal(straight, Path(open, westOnly));

        // Leaving the start is limited by its exit bits: only east (bit 2) is open.
        var eastExit = new int[6];
        // The way round would leave (0,0) north to (0,1) instead of east, so the 10-cost straight
        // path wins.
        eastExit[0] = HexObjectMaskHelper.ModifyTilesData(2, (int)HexObjectMask.Visitable, false, true);
        Assert.Equal(straight, Path(open, eastExit));
    }

    [Fact]
    public void AreaHoldsTilesWithinCostAndOutsideObstacles()
    {
        var area = new List<Vector2Int>();
        // With a budget of 2, (0,1) costs 1 and (1,1) totals 2. (1,0) at 9 and (2,0) at 3 are out,
        // and the start tile is not listed.
        PathfindingHelper.FindArea(new(0, 0), 2, new bool[6], Costs, new int[6], Size, area);
        Assert.Equal(new[] { new Vector2Int(0, 1), new Vector2Int(1, 1) }, area.OrderBy(p => p.x));

        area.Clear();
        // With (0,1) blocked, every way starts through (1,0) at 9. (1,1) and (2,0) then total 10
        // and fit, while (2,1) would total 11.
        PathfindingHelper.FindArea(new(0, 0), 10, new[] { false, false, false, true, false, false }, Costs, new int[6], Size, area);
        Assert.Equal(new[] { new Vector2Int(1, 0), new Vector2Int(1, 1), new Vector2Int(2, 0) },
            area.OrderBy(p => p.x).ThenBy(p => p.y));

        // A unit can move when any neighbour is within its cost, as in the area: (0,1) costs 1 though (1,0) costs 9.
        Assert.True(PathfindingHelper.CanMove(new(0, 0), 1, Costs, Size));
        // A budget of 0 reaches no neighbour.
        Assert.False(PathfindingHelper.CanMove(new(0, 0), 0, Costs, Size));
    }

    [Fact]
    public void VariablesAreFoundByNameAndIdAndSurviveSaving()
    {
        var variables = new HexVariablesModel();
        var gold = variables.AddVariableIfNotExists("Gold", VariableType.Int);
        // Adding an existing name returns its id even when asked for another type.
        Assert.Equal(gold, variables.AddVariableIfNotExists("Gold", VariableType.Bool));
        variables.SetInt(gold, 5);
        Assert.Equal(5, variables.GetInt("Gold"));
        variables.SetInt("Gold", 7);
        // SetBool on an int variable changes nothing: the int stays 7 and the bool reads false by
        // both id and name.
        variables.SetBool(gold, true);
        Assert.Equal(7, variables.GetInt(gold));
        Assert.False(variables.GetBool(gold));
        Assert.False(variables.GetBool("Gold"));

        // Setting a bool by a new name creates the variable, as HasVariable then confirms.
        variables.SetBool("Open", true);
        Assert.True(variables.HasVariable("Open"));
        Assert.Equal(variables.VariablesDict.Values.Single(v => v.Name == "Open").Id, variables.AddVariableIfNotExists("Open", VariableType.Bool));
        Assert.Equal(VariableType.Bool, variables.GetVariableType("Open"));
        Assert.Equal(VariableType.Int, variables.GetVariableType(gold));
        // An unknown name reports Unknown type and reads as 0.
        Assert.Equal(VariableType.Unknown, variables.GetVariableType("Wood"));
        Assert.Equal(0, variables.GetInt("Wood"));

        // After a JsonUtility round trip, values still read by both id and name.
        var loaded = JsonUtility.FromJson<HexVariablesModel>(JsonUtility.ToJson(variables));
        Assert.Equal(7, loaded.GetInt(gold));
        Assert.True(loaded.GetBool("Open"));
    }

    [Fact]
    public void TerrainOverridesNormalizeWeightsAndChooseByWeight()
    {
        var grass = TestData.Set(ScriptableObject.CreateInstance<HexTile>(), ("_uid", 1ul));
        var snowTiles = new[] { 2ul, 3ul, 4ul }.Select(uid => TestData.Set(ScriptableObject.CreateInstance<HexTile>(), ("_uid", uid))).ToArray();
        // The grass tile gets its own fresh terrain, so it differs from snow.
        grass.Terrain = ScriptableObject.CreateInstance<HexTerrain>();
        var snow = TestData.Set(ScriptableObject.CreateInstance<HexTerrain>(), ("_tiles", snowTiles));
        var overrides = ScriptableObject.CreateInstance<HexTerrainOverrides>();

        var rules = new Dictionary<HexTile, int> { [snowTiles[0]] = 1, [snowTiles[1]] = 3 };
        overrides.SetOverrideRules(grass, snow, rules);
        // Weights 1 and 3 out of 4 become 25 and 75 percent.
        Assert.Equal(new[] { 25, 75 }, overrides.GetOverrideRules(grass.Terrain, snow)[grass].Values);

        // Equal zero weights share 100, the rounding rest going to the first.
        rules = snowTiles.ToDictionary(t => t, _ => 0);
        overrides.SetOverrideRules(grass, snow, rules);
        Assert.Equal(new[] { 34, 33, 33 }, overrides.GetOverrideRules(grass.Terrain, snow)[grass].Values);

        rules = new Dictionary<HexTile, int> { [snowTiles[0]] = 0, [snowTiles[1]] = 100, [snowTiles[2]] = 0 };
        overrides.SetOverrideRules(grass, snow, rules);
        // With weights 0, 100 and 0, every draw gives the middle tile. Asking for the tile's own
        // terrain returns the tile itself.
        Assert.All(Enumerable.Range(0, 50), _ => Assert.Same(snowTiles[1], overrides.GetOverrideTile(grass, snow)));
        Assert.Same(grass, overrides.GetOverrideTile(grass, grass.Terrain));

        rules = new Dictionary<HexTile, int> { [snowTiles[0]] = 50, [snowTiles[2]] = 50 };
        overrides.SetOverrideRules(grass, snow, rules);
        // Over 200 draws at 50/50, both weighted tiles appear and the omitted second tile does
        // not.
        var chosen = Enumerable.Range(0, 200).Select(_ => overrides.GetOverrideTile(grass, snow)).Distinct();
        Assert.Equal(new[] { snowTiles[0], snowTiles[2] }, chosen.OrderBy(t => t.Uid));
    }

    [Fact]
    public void GlobalTriggerGraphRunsFromStartThroughModifyAndCheckToEnd()
    {
        // start -> check Open: false -> set Open -> end; true -> set Gold 5 -> end.
        var variables = new HexVariablesModel();
        var open = variables.AddVariableIfNotExists("Open", VariableType.Bool);
        var gold = variables.AddVariableIfNotExists("Gold", VariableType.Int);
        var trigger = new HexGlobalTriggerModel();
        var graph = trigger.Graph;
        graph.Nodes.Add(TestData.Set(new ActionStartNode { Guid = "start" }, ("_outputPort", "start>")));
        graph.Nodes.Add(TestData.Set(new ActionCheckVariableNode { Guid = "check" },
            ("_id", open), ("_name", "Open"), ("_type", VariableType.Bool), ("_boolValue", true), ("_truePort", "yes>"), ("_falsePort", "no>")));
        graph.Nodes.Add(TestData.Set(new ActionModifyVariableNode { Guid = "setOpen" },
            ("_id", open), ("_name", "Open"), ("_type", VariableType.Bool), ("_boolValue", true), ("_outputPort", "setOpen>")));
        graph.Nodes.Add(TestData.Set(new ActionModifyVariableNode { Guid = "setGold" },
            ("_id", gold), ("_name", "Gold"), ("_type", VariableType.Int), ("_intValue", 5), ("_outputPort", "setGold>")));
        graph.Nodes.Add(new ActionEndNode { Guid = "end" });
        foreach (var (from, port, to) in new[] { ("start", "start>", "check"), ("check", "no>", "setOpen"), ("check", "yes>", "setGold"), ("setOpen", "setOpen>", "end"), ("setGold", "setGold>", "end") })
        {
            // Each connection targets an input port named ">" plus the target's guid, from the
            // named output port of the source.
            graph.Connections.Add(new NodeConnection(to, ">" + to, from, port));
        }

        // The model is built with this variables model, so the asserts below read the same object
        // the graph changes.
        var model = TestData.Set(new HexMapModel(), ("_globalVariables", variables), ("_globalTriggers", new List<HexGlobalTriggerModel> { trigger }));
        model.Validate();
        var map = ScriptableObject.CreateInstance<HexMap>();
        map.Initialize(model);
        var savefile = new Savefile(map);
        // The same map is used for the save file and the battle, and the controller is initialized
        // from the save file.
        savefile.StartBattle(map);
        var controller = new GameController();
        controller.Initialize(savefile);
        var changes = new List<string>();
        var events = controller.EventManager.Get<IMapEvents>();
        events.OnBoolVariableChange += (name, value) => changes.Add($"{name}={value}");
        events.OnIntVariableChange += (name, value) => changes.Add($"{name}={value}");

        void RunTurn()
        {
            // StartNewTurn must return true. Simulate is then called until it returns false.
            Assert.True(controller.StartNewTurn());
            while (controller.Simulate())
            {
            }

            // A null current node means the run reached the end and did not stop partway.
            Assert.Null(graph.CurrentNodeGuid);
        }

        RunTurn();
        // The first turn finds Open false, so only Open is set and Gold stays 0.
        Assert.Equal(new[] { "Open=True" }, changes);
        Assert.True(variables.GetBool("Open"));
        Assert.Equal(0, variables.GetInt("Gold"));

        // The second turn finds Open true and takes the true port to set Gold to 5.
        RunTurn();
        Assert.Equal(new[] { "Open=True", "Gold=5" }, changes);
        Assert.Equal(5, variables.GetInt(gold));
    }
}
