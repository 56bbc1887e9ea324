/*
 * Holds a hex map's editable state: flat row-major terrain and road arrays of width times height,
 * a per-tile terrain override layer, and every placed entity. Entities are kept both in a
 * serialized list and in an id-keyed dictionary that all lookups read. Each placement, move or
 * removal updates both collections, and changes to objects or creatures rebuild the per-tile
 * interaction and interactable-id masks from the object definitions in HexDatabase. After Unity
 * deserializes the map, OnAfterDeserialize upgrades older saved layouts and rebuilds the
 * dictionaries. Validate then allocates any missing arrays and the masks, and must run before the
 * tile or mask getters; Initialize attaches interactions to entities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace SOLNEVO
{
    [Serializable]
    public class HexMapModel : ISerializationCallbackReceiver
    {
        /// <summary>
        /// Save-format version read in OnAfterDeserialize: below 1 the legacy per-kind lists are
        /// moved, below 2 variable nodes are registered as global variables, and it ends at 2.
        /// </summary>
        [SerializeField, HideInInspector] private int _serializedVersion;

        /// <summary>
        /// Legacy per-kind lists from version 0 saves; OnAfterDeserialize moves their contents into
        /// _entities and then clears them, so after loading they stay empty.
        /// </summary>
        [SerializeField, FormerlySerializedAs("_props")]
        private List<HexObjectModel> _objects = new();

        [SerializeField] private List<HexCreatureModel> _creatures = new();

        [SerializeField] private List<HexHeroModel> _heroes = new();

        /// <summary>
        /// Serialized by reference so subclasses of HexEntityModel keep their concrete type; this
        /// is the saved list, while _entitiesDict is what lookups read, so the two must be changed
        /// together.
        /// </summary>
        [SerializeReference, FormerlySerializedAs("_objects")]
        private List<HexEntityModel> _entities = new();

        /// <summary>
        /// Row-major per-tile data: the tile at (x, y) sits at index y * _width + x, e.g. (2, 1) on
        /// a 5-wide map is index 7. Each road short packs the type in the low byte and the
        /// variation in the high byte; 0 means no road.
        /// </summary>
        [SerializeField] private ulong[] _terrain;
        [SerializeField] private short[] _roads;

        [SerializeField] private int _width;
        [SerializeField] private int _height;

        [SerializeField] private HexVariablesModel _globalVariables;

        /// <summary>
        /// Map-specific interactions keyed by entity, rebuilt into _interactionsDict on deserialize
        /// and pushed onto entities by Initialize.
        /// </summary>
        [SerializeField] private List<ReferenceKeyValue<HexEntityModel, BaseInteraction>> _interactions = new();
        [SerializeField] private List<HexGlobalTriggerModel> _globalTriggers = new();

        private Dictionary<ulong, HexEntityModel> _entitiesDict = new();
        private Dictionary<HexEntityModel, BaseInteraction> _interactionsDict = new();

        /// <summary>
        /// Per-tile caches rebuilt by RefreshInteractionMask: the mask value of whatever occupies
        /// the tile, and the id of the object that wrote it, 0 where none did.
        /// </summary>
        private int[] _interactionMask;
        private ulong[] _interactableIdMask;

        /// <summary>
        /// Runtime terrain layer over _terrain: a nonzero entry replaces the base tile in
        /// GetTerrainTile, 0 means no override. It is reallocated empty whenever its length stops
        /// matching _terrain, so any resize drops all overrides.
        /// </summary>
        [SerializeField] private ulong[] _terrainOverrides;

        public int Width => _width;
        public int Height => _height;

        public Vector2Int Size => new(_width, _height);
        public short[] Roads => _roads;

        public HexVariablesModel GlobalVariables => _globalVariables;
        public IReadOnlyList<HexGlobalTriggerModel> GlobalTriggers => _globalTriggers;

        public int[] InteractionMask => _interactionMask;

        public IEnumerable<HexEntityModel> GetEnumerable(bool includeDisabled = false)
        {
            // The bool OR keeps disabled entities only when includeDisabled is true; order follows
            // dictionary enumeration, not _entities.
            return _entitiesDict.Where(p => p.Value.Enabled | includeDisabled).Select(p => p.Value);
        }

        public IEnumerable<T> GetEnumerable<T>(bool includeDisabled = false)
        {
            return _entitiesDict.Where(p => p.Value.Enabled | includeDisabled).Select(p => p.Value).OfType<T>();
        }

        /// <summary>
        /// Allocates width * height terrain and road arrays when they are missing or empty, then
        /// builds the masks; RefreshInteractionMask sizes everything from _terrain.Length, so
        /// _terrain has to exist first.
        /// </summary>
        public void Validate()
        {
            if (_terrain == null || _terrain.Length == 0)
            {
                _terrain = new ulong[_width * _height];
            }

            if (_roads == null || _roads.Length == 0)
            {
                _roads = new short[_width * _height];
            }

            RefreshInteractionMask();
        }

        /// <summary>
        /// Two passes: every object, disabled ones included, first takes the interaction from its
        /// database definition, then each map-level entry in _interactions is assigned to its
        /// entity if that entity is a HexInteractableEntityModel. The second pass runs later, so it
        /// wins where both apply, even when its value is the null that AddInteraction stores.
        /// </summary>
        public void Initialize()
        {
            foreach (var obj in GetEnumerable<HexObjectModel>(true))
            {
                var prop = HexDatabase.Instance.GetObject(obj.Uid);
                if (prop != null)
                {
                    var interaction = prop.Interaction;
                    if (interaction != null)
                    {
                        obj.Interaction = interaction;
                    }
                }
                else
                {
                    Debug.LogError($"Object {obj.Uid} is missing.");
                }
            }

            foreach (var pair in _interactions)
            {
                if (pair.Key != null)
                {
                    if (pair.Key is HexInteractableEntityModel interactable)
                    {
                        interactable.Interaction = pair.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Clears both masks and refills them from enabled entities only. Each object definition
        /// lists mask cells relative to the object's position, e.g. a cell at (1, -1) for an object
        /// at (4, 3) lands on (5, 2). Cells outside the map are dropped, and a later object
        /// overwrites an earlier one on a shared tile.
        /// </summary>
        public void RefreshInteractionMask()
        {
            if (_interactionMask == null || _interactionMask.Length != _terrain.Length)
            {
                _interactionMask = new int[_terrain.Length];
                _interactableIdMask = new ulong[_terrain.Length];
            }

            if (_terrainOverrides == null || _terrainOverrides.Length != _terrain.Length)
            {
                _terrainOverrides = new ulong[_terrain.Length];
            }

            Array.Fill(_interactionMask, 0);
            Array.Fill(_interactableIdMask, 0ul);

            foreach (var obj in GetEnumerable<HexObjectModel>())
            {
                var objUid = obj.Uid;
                var objDef = HexDatabase.Instance.GetObject(objUid);
                if (objDef != null)
                {
                    foreach (var maskPair in objDef.InteractionMask)
                    {
                        var pos = new Vector2Int(maskPair.Key.x + obj.Position.x, maskPair.Key.y + obj.Position.y);
                        if (pos.x >= 0 && pos.y >= 0 && pos.x < _width && pos.y < _height)
                        {
                            var index = pos.y * _width + pos.x;
                            var mask = maskPair.Value;
                            var type = HexObjectMaskHelper.GetType(mask);

                            // Fill in tile data.
                            if (type is HexObjectMask.Visitable or HexObjectMask.BlockVisitable)
                            {
                                // Visitable cells whose tile data bits are empty get the helper's
                                // default tile data before being stored.
                                if (HexObjectMaskHelper.IsTileDataEmpty(mask))
                                {
                                    mask = HexObjectMaskHelper.GetDefaultTileData(mask);
                                }
                            }

                            _interactionMask[index] = mask;
                            _interactableIdMask[index] = obj.Id;
                        }
                    }
                }
                else
                {
                    Debug.LogError($"Object {objUid} is missing.");
                }
            }

            // Creatures run after objects, so a creature's tile becomes BlockVisitable with
            // default tile data even on top of an object, while that tile's interactable id stays
            // the object's.
            foreach (var creature in GetEnumerable<HexCreatureModel>())
            {
                if (IsInBounds(creature.Position))
                {
                    var index = creature.Position.y * _width + creature.Position.x;
                    _interactionMask[index] = HexObjectMaskHelper.GetDefaultTileData((int)HexObjectMask.BlockVisitable);
                }
            }
        }

        /// <summary>
        /// An override of 0 falls through to the base terrain. No overload checks bounds, so a
        /// position outside the arrays throws.
        /// </summary>
        public ulong GetTerrainTile(int index)
        {
            return _terrainOverrides[index] != 0 ? _terrainOverrides[index] : _terrain[index];
        }

        public ulong GetTerrainTile(int x, int y)
        {
            return _terrainOverrides[y * _width + x] != 0 ? _terrainOverrides[y * _width + x] : _terrain[y * _width + x];
        }

        public ulong GetTerrainTile(Vector2Int position)
        {
            return _terrainOverrides[position.y * _width + position.x] != 0
                ? _terrainOverrides[position.y * _width + position.x]
                : _terrain[position.y * _width + position.x];
        }

        public int GetInteractionMask(int index) => _interactionMask[index];
        public int GetInteractionMask(int x, int y) => _interactionMask[y * _width + x];
        public ulong GetInteractableId(int index) => _interactableIdMask[index];
        public ulong GetInteractableId(int x, int y) => _interactableIdMask[y * _width + x];

        public (byte Type, byte Variation) GetRoad(Vector2Int position) => GetRoad(position.y * _width + position.x);

        /// <summary>
        /// Low byte is the type, the byte above it the variation. A variation of 128 or more makes
        /// the short negative; the shift sign-extends, but the byte cast keeps only the low 8 bits,
        /// so e.g. variation 200 still reads back as 200.
        /// </summary>
        public (byte Type, byte Variation) GetRoad(int index)
        {
            var data = _roads[index];

            var type = (byte)(data & 0xff);
            var variant = (byte)(data >> 8);
            return (type, variant);
        }

        public bool HasRoad(Vector2Int position) => HasRoad(position.y * _width + position.x);
        public bool HasRoad(int index) => _roads[index] != 0;

        /// <summary>
        /// Negative positions are refused, and positions past the right or top edge return true
        /// because ReplaceTerrainTile grows the map for them. Inside the map it compares with the
        /// effective tile, so a cell whose override already equals uid counts as not replaceable.
        /// </summary>
        public bool CanReplaceTerrainTile(Vector2Int position, ulong uid)
        {
            if (position.x < 0 || position.y < 0)
            {
                return false;
            }

            if (position.x >= _width || position.y >= _height)
            {
                return true;
            }

            return GetTerrainTile(position) != uid;
        }

        public void ReplaceTerrainTile(Vector2Int position, ulong uid)
        {
            if (position.x < 0 || position.y < 0)
            {
                return;
            }

            // Grows only as far as needed and never shrinks: writing (5, 1) on a 4 by 3 map
            // resizes it to 6 by 3.
            if (position.x >= _width || position.y >= _height)
            {
                ResizeMap(Mathf.Max(position.x + 1, _width), Mathf.Max(position.y + 1, _height));
            }

            _terrain[position.y * _width + position.x] = uid;
        }

        /// <summary>
        /// Setting the base tile itself as the override clears the override instead of storing a
        /// copy of the base value. No bounds check is made here.
        /// </summary>
        public void SetTileOverride(Vector2Int position, ulong tileUid)
        {
            if (tileUid == _terrain[position.y * _width + position.x])
            {
                _terrainOverrides[position.y * _width + position.x] = 0;
                return;
            }

            _terrainOverrides[position.y * _width + position.x] = tileUid;
        }

        public void ResetTileOverride(Vector2Int position)
        {
            _terrainOverrides[position.y * _width + position.x] = 0;
        }

        public void ReplaceRoad(Vector2Int position, byte type, byte variant)
        {
            if (position.x < 0 || position.y < 0)
            {
                return;
            }

            if (position.x >= _width || position.y >= _height)
            {
                ResizeMap(Mathf.Max(position.x + 1, _width), Mathf.Max(position.y + 1, _height));
            }

            // Type 3 with variant 2 packs as 3 | (2 << 8) = 515.
            _roads[position.y * _width + position.x] = (short)(type | (variant << 8));
        }

        /// <summary>
        /// Shifts every tile and road by direction and changes the size by the same amount, e.g.
        /// direction (1, 0) on a 4 by 3 map gives 5 by 3 with column 0 left empty. Cells pushed
        /// below zero are dropped. Entity positions are not changed, and the final mask refresh
        /// clears all overrides.
        /// </summary>
        public void MoveTerrain(Vector2Int direction)
        {
            var newSize = new Vector2Int(_width + direction.x, _height + direction.y);
            var terrain = new ulong[newSize.x * newSize.y];
            var roads = new short[newSize.x * newSize.y];

            for (var x = 0; x < _width; x++)
            {
                for (var y = 0; y < _height; y++)
                {
                    var newPosition = new Vector2Int(x, y) + direction;
                    if (newPosition.x >= 0 && newPosition.x <= newSize.x && newPosition.y >= 0 &&
                        newPosition.y <= newSize.y)
                    {
                        terrain[newPosition.y * newSize.x + newPosition.x] = _terrain[y * _width + x];
                        roads[newPosition.y * newSize.x + newPosition.x] = _roads[y * _width + x];
                    }
                }
            }

            _terrain = terrain;
            _roads = roads;
            _width = newSize.x;
            _height = newSize.y;
            RefreshInteractionMask();
        }

        public HexEntityModel GetEntity(ulong id)
        {
            return _entitiesDict.TryGetValue(id, out var entity) ? entity : null;
        }

        /// <summary>
        /// Only rejects negative coordinates; cells past the edges are accepted, and
        /// RefreshInteractionMask drops their mask cells.
        /// </summary>
        public bool CanPlaceObject(Vector2Int position) => position is { x: >= 0, y: >= 0 };

        /// <summary>
        /// Each Place method follows the same order: a fresh id, then the dictionary, then the
        /// saved list. Only object and creature placement rebuild the masks, because
        /// RefreshInteractionMask reads no other entity kind.
        /// </summary>
        public ulong PlaceObject(Vector2Int position, Vector2 offset, ulong uid)
        {
            var id = GenerateId();
            var entity = new HexObjectModel(uid, id, position, offset);
            _entitiesDict[id] = entity;
            _entities.Add(entity);
            RefreshInteractionMask();
            return id;
        }

        /// <summary>
        /// Overwrites any id the entity already carries, so a re-added entity gets a new one.
        /// </summary>
        public ulong AddEntity(HexEntityModel entity)
        {
            var id = GenerateId();
            entity.Id = id;
            _entitiesDict[id] = entity;
            _entities.Add(entity);
            RefreshInteractionMask();
            return id;
        }

        public HexObjectModel GetObject(ulong id)
        {
            return _entitiesDict.TryGetValue(id, out var entity) && entity is HexObjectModel obj ? obj : null;
        }

        /// <summary>
        /// True only when no entity of any kind, disabled ones included, sits on the position; each
        /// call scans every entity.
        /// </summary>
        public bool CanPlaceCreature(Vector2Int position) => _entitiesDict.Count(p => p.Value.Position == position) == 0;

        public ulong PlaceCreature(Vector2Int position, ulong uid)
        {
            var id = GenerateId();
            var entity = new HexCreatureModel(uid, id, position);
            _entitiesDict[id] = entity;
            _entities.Add(entity);
            RefreshInteractionMask();
            return id;
        }

        public bool CanPlaceHero(Vector2Int position) => _entitiesDict.Count(p => p.Value.Position == position) == 0;

        public ulong PlaceHero(Vector2Int position, ulong uid)
        {
            var id = GenerateId();
            var entity = new HexHeroModel(uid, id, position);
            _entitiesDict[id] = entity;
            _entities.Add(entity);
            return id;
        }

        public ulong PlaceProximityTrigger(Vector2Int position)
        {
            var id = GenerateId();
            var entity = new HexProximityTriggerModel(id, position);
            _entitiesDict[id] = entity;
            _entities.Add(entity);
            return id;
        }

        public ulong PlaceSpawnPoint(Vector2Int position)
        {
            var id = GenerateId();
            var entity = new HexSpawnAreaModel(id, position);
            _entitiesDict[id] = entity;
            _entities.Add(entity);
            return id;
        }

        public ulong PlaceMapZone(Vector2Int position)
        {
            var id = GenerateId();
            var entity = new HexMapZoneModel(id, position);
            _entitiesDict[id] = entity;
            _entities.Add(entity);
            return id;
        }

        /// <summary>
        /// Unknown ids are ignored. The offset is stored only for objects, and masks are rebuilt
        /// only for objects and creatures.
        /// </summary>
        public void MoveEntity(Vector2Int position, Vector2 offset, ulong id)
        {
            if (_entitiesDict.TryGetValue(id, out var entity))
            {
                entity.Position = position;
                if (entity is HexObjectModel obj)
                {
                    obj.Offset = offset;
                    RefreshInteractionMask();
                }
                else if (entity is HexCreatureModel)
                {
                    RefreshInteractionMask();
                }
            }
        }

        public void RemoveEntity(ulong id)
        {
            if (_entitiesDict.TryGetValue(id, out var entity))
            {
                _entitiesDict.Remove(id);
                _entities.Remove(entity);
                if (entity is HexObjectModel or HexCreatureModel)
                {
                    RefreshInteractionMask();
                }
            }
        }

        public HexHeroModel GetHero(ulong id)
        {
            return _entitiesDict.TryGetValue(id, out var entity) && entity is HexHeroModel hero ? hero : null;
        }

        /// <summary>
        /// Copies each old cell to the same (x, y) under the new row stride; its callers only pass
        /// sizes at least as large as the current ones, so every old cell fits. The mask refresh
        /// also reallocates the override layer, clearing it.
        /// </summary>
        private void ResizeMap(int newWidth, int newHeight)
        {
            var terrain = new ulong[newWidth * newHeight];
            var roads = new short[newWidth * newHeight];

            for (var x = 0; x < _width; x++)
            {
                for (var y = 0; y < _height; y++)
                {
                    terrain[y * newWidth + x] = _terrain[y * _width + x];
                    roads[y * newWidth + x] = _roads[y * _width + x];
                }
            }

            _terrain = terrain;
            _roads = roads;
            _width = newWidth;
            _height = newHeight;
            RefreshInteractionMask();
        }

        public bool IsInBounds(Vector2Int position)
        {
            return position.x >= 0 && position.y >= 0 && position.x < _width && position.y < _height;
        }

        public Vector2Int Clamp(Vector2Int position)
        {
            position.x = Mathf.Clamp(position.x, 0, _width - 1);
            position.y = Mathf.Clamp(position.y, 0, _height - 1);
            return position;
        }

        /// <summary>
        /// These lookups use the dictionary indexer, so an unknown id throws KeyNotFoundException
        /// instead of returning false or null.
        /// </summary>
        public bool IsInteractable(ulong id) => _entitiesDict[id] is HexInteractableEntityModel;

        public bool HasInteraction(ulong id) => _interactionsDict.ContainsKey(_entitiesDict[id]);

        public BaseInteraction GetInteraction(ulong id) => _interactionsDict[_entitiesDict[id]];

        /// <summary>
        /// Registers a null interaction in both the dictionary and the saved list. A second call
        /// for the same id overwrites the dictionary entry but appends another list entry;
        /// RemoveInteraction removes all of them.
        /// </summary>
        public void AddInteraction(ulong id)
        {
            var entity = _entitiesDict[id];
            _interactionsDict[entity] = null;
            _interactions.Add(new ReferenceKeyValue<HexEntityModel, BaseInteraction>(entity, null));
        }

        public void RemoveInteraction(ulong id)
        {
            var entity = _entitiesDict[id];
            if (_interactionsDict.ContainsKey(entity))
            {
                _interactionsDict.Remove(entity);
                _interactions.RemoveAll(p => p.Key == entity);
            }
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
        }

        /// <summary>
        /// Unity restores only the serialized lists, so after the step-by-step upgrades both
        /// dictionaries are rebuilt here.
        /// </summary>
        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            // v0 -> v1
            if (_serializedVersion < 1)
            {
                // Legacy lists are copied only when _entities is still empty and are cleared
                // either way, so a save holding both keeps only _entities.
                if (_entities.Count == 0)
                {
                    foreach (var prop in _objects)
                    {
                        _entitiesDict[prop.Id] = prop;
                        _entities.Add(prop);
                    }

                    foreach (var creature in _creatures)
                    {
                        _entitiesDict[creature.Id] = creature;
                        _entities.Add(creature);
                    }

                    foreach (var hero in _heroes)
                    {
                        _entitiesDict[hero.Id] = hero;
                        _entities.Add(hero);
                    }
                }

                _objects.Clear();
                _creatures.Clear();
                _heroes.Clear();

                _serializedVersion = 1;
            }

            // v1 -> v2
            if (_serializedVersion < 2)
            {
                // Every variable node in map interactions and global triggers takes the id of the
                // global variable with its name, creating one of the node's type when none exists;
                // nodes sharing a name end up sharing one variable.
                foreach (var pair in _interactions)
                {
                    if (pair.Value is ActionInteraction actionInteraction)
                    {
                        foreach (var node in actionInteraction.Graph.Nodes.OfType<ActionModifyVariableNode>())
                        {
                            node.Id = _globalVariables.AddVariableIfNotExists(node.Name, node.Type);
                        }

                        foreach (var node in actionInteraction.Graph.Nodes.OfType<ActionCheckVariableNode>())
                        {
                            node.Id = _globalVariables.AddVariableIfNotExists(node.Name, node.Type);
                        }
                    }
                }

                foreach (var trigger in _globalTriggers)
                {
                    foreach (ActionModifyVariableNode node in trigger.Graph.Nodes.OfType<ActionModifyVariableNode>())
                    {
                        node.Id = _globalVariables.AddVariableIfNotExists(node.Name, node.Type);
                    }

                    foreach (var node in trigger.Graph.Nodes.OfType<ActionCheckVariableNode>())
                    {
                        node.Id = _globalVariables.AddVariableIfNotExists(node.Name, node.Type);
                    }
                }

                _serializedVersion = 2;
            }

            _entitiesDict.Clear();
            foreach (var entity in _entities)
            {
                // Entities saved with id 0 get a fresh one. If two entries share an id, the later
                // one replaces the earlier in the dictionary while both stay in _entities.
                if (entity.Id == 0)
                {
                    entity.Id = GenerateId();
                }

                _entitiesDict[entity.Id] = entity;
            }

            _interactionsDict.Clear();
            foreach (var pair in _interactions)
            {
                if (pair.Key != null)
                {
                    _interactionsDict[pair.Key] = pair.Value;
                }
            }
        }

        /// <summary>
        /// Draws random ids until one is not already a key of _entitiesDict.
        /// </summary>
        private ulong GenerateId()
        {
            ulong uid;
            do
            {
                uid = HexHelper.GenerateUID();
            } while (_entitiesDict.ContainsKey(uid));

            return uid;
        }
    }
}
