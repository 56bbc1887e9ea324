/*
 * Exercises HexMapModel end to end on one shared model. It grows the grid by placing terrain and
 * roads outside it, places each entity kind, and checks that the per-tile interaction mask follows
 * the placed objects and creatures. It then moves and removes entities, shifts the terrain, flags
 * interactions and round-trips the model through JsonUtility. The steps build on each other, so
 * later asserts depend on positions and flags set earlier. The stubbed database gives object 11
 * two cells: a visitable one at its origin and a blocked one a column east.
 */
using SOLNEVO;
using UnityEngine;
using Xunit;

namespace Game.Tests;

public class HexMapModelTests
{
    /// <summary>
    /// xUnit builds a new instance for each Fact, so the engine loop is reset once before every
    /// test in this class.
    /// </summary>
    public HexMapModelTests() => EngineLoop.Reset();

    [Fact]
    public void EditingAMapPlacesMovesRemovesAndRoundTripsEntities()
    {
        // Cell coordinates are offsets from the object's position: placed at (2,2) below, the
        // cells land on (2,2) and (3,2).
        TestData.UseDatabase(TestData.Object(11, (0, 0, HexObjectMask.Visitable), (1, 0, HexObjectMask.Blocked)));
        var map = new HexMapModel();
        map.Validate();

        // Terrain and roads placed outside the map grow it, keeping what was there.
        map.ReplaceTerrainTile(new Vector2Int(5, 4), 7);
        map.ReplaceRoad(new Vector2Int(6, 5), 2, 3);
        // Size becomes the largest index plus one on each axis: the road at (6,5) gives (7,6),
        // which also covers the terrain tile at (5,4).
        Assert.Equal(new Vector2Int(7, 6), map.Size);
        Assert.Equal(7ul, map.GetTerrainTile(5, 4));
        Assert.Equal(((byte)2, (byte)3), map.GetRoad(new Vector2Int(6, 5)));

        var objectId = map.PlaceObject(new Vector2Int(2, 2), Vector2.zero, 11);
        var creatureId = map.PlaceCreature(new Vector2Int(4, 1), 21);
        // A tile holding a creature is refused for a hero.
        Assert.False(map.CanPlaceHero(new Vector2Int(4, 1)));
        var heroId = map.PlaceHero(new Vector2Int(1, 1), 31);
        var triggerId = map.PlaceProximityTrigger(new Vector2Int(0, 4));
        var spawnId = map.PlaceSpawnPoint(new Vector2Int(5, 3));
        var zoneId = map.PlaceMapZone(new Vector2Int(6, 0));
        Assert.Equal(
            new[] { EntityType.Object, EntityType.Creature, EntityType.Hero, EntityType.ProximityTrigger, EntityType.SpawnPoint, EntityType.MapZone },
            new[] { objectId, creatureId, heroId, triggerId, spawnId, zoneId }.Select(id => map.GetEntity(id).Type));
        Assert.Equal(31ul, map.GetHero(heroId).Uid);

        // A creature outside the map marks no tile.
        var strayId = map.PlaceCreature(new Vector2Int(7, 0), 21);
        // The stray's x of 7 equals the width of the 7-wide map, so a wrapped row-major index
        // would fall on (0,1); the assert shows that tile stays unmarked.
        Assert.Equal(0, map.GetInteractionMask(0, 1));
        map.RemoveEntity(strayId);

        // The interaction mask follows the object's HexObject mask, visitable cells getting default tile data.
        Assert.Equal(HexObjectMaskHelper.GetDefaultTileData((int)HexObjectMask.Visitable), map.GetInteractionMask(2, 2));
        Assert.Equal((int)HexObjectMask.Blocked, map.GetInteractionMask(3, 2));
        Assert.Equal(objectId, map.GetInteractableId(3, 2));

        // Moving the object clears its old cells and marks new ones, so the blocked cell goes from
        // (3,2) to (5,4). The sub-tile offset is stored on the object.
        map.MoveEntity(new Vector2Int(4, 4), new Vector2(0.25f, 0), objectId);
        Assert.Equal(0, map.GetInteractionMask(2, 2));
        Assert.Equal((int)HexObjectMask.Blocked, map.GetInteractionMask(5, 4));
        Assert.Equal(new Vector2(0.25f, 0), map.GetObject(objectId).Offset);
        map.MoveEntity(new Vector2Int(3, 1), Vector2.zero, creatureId);
        // After the creature moves, the refresh gives its new tile block-visitable data with all
        // entries open.
        map.RefreshInteractionMask();
        Assert.Equal(HexObjectMaskHelper.GetDefaultTileData((int)HexObjectMask.BlockVisitable), map.GetInteractionMask(3, 1));

        map.RemoveEntity(zoneId);
        Assert.Null(map.GetEntity(zoneId));

        // Shifting by (1,1) grows the size from 7x6 to 8x7. The terrain tile moves from (5,4) to
        // (6,5) and the road from (6,5) to (7,6).
        map.MoveTerrain(new Vector2Int(1, 1));
        Assert.Equal(new Vector2Int(8, 7), map.Size);
        Assert.Equal(7ul, map.GetTerrainTile(6, 5));
        Assert.Equal(((byte)2, (byte)3), map.GetRoad(new Vector2Int(7, 6)));

        Assert.True(map.IsInteractable(triggerId));
        Assert.False(map.IsInteractable(heroId));
        // Adding and then removing the creature's interaction leaves only the trigger flagged.
        map.AddInteraction(triggerId);
        map.AddInteraction(creatureId);
        map.RemoveInteraction(creatureId);
        Assert.True(map.HasInteraction(triggerId));
        Assert.False(map.HasInteraction(creatureId));

        // The copy is validated before use, and the comparison covers entity kind, id, uid and
        // position in enumeration order.
        var copy = JsonUtility.FromJson<HexMapModel>(JsonUtility.ToJson(map));
        copy.Validate();
        Assert.Equal(
            map.GetEnumerable().Select(e => (e.GetType(), e.Id, e.Uid, e.Position)),
            copy.GetEnumerable().Select(e => (e.GetType(), e.Id, e.Uid, e.Position)));
        Assert.True(copy.HasInteraction(triggerId));
        Assert.False(copy.HasInteraction(creatureId));
        Assert.Equal(map.GetInteractionMask(5, 4), copy.GetInteractionMask(5, 4));

        // The object's IsInteractable flag is read only after Initialize runs on the deserialized
        // copy.
        copy.Initialize();
        Assert.True(((HexObjectModel)copy.GetEntity(objectId)).IsInteractable);
    }
}
