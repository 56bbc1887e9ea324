/*
 * Provides lookups for map and campaign configuration: terrains and their tiles, roads, objects,
 * creatures, heroes, players and audio presets. The first database asset found in Resources is
 * cached lazily as a singleton. Lookups build their dictionaries on demand by loading every
 * matching asset from Resources. The dictionaries stay cached until the static Invalidate marks
 * every enabled database stale, and the next guarded call then rebuilds everything.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SOLNEVO
{
    [CreateAssetMenu(menuName = "Hex/Config/Database")]
    public class HexDatabase : ScriptableObject
    {
        private static HexDatabase _instance;
        
        [SerializeField] private HexMask _mask;
        
        [SerializeField] private Sprite _proximityTriggerIcon;
        [SerializeField] private Sprite _spawnPointIcon;
        [SerializeField] private Sprite _mapZoneIcon;

        /// <summary>
        /// Raw asset arrays, filled only by Validate. The public array getters return them as they
        /// are, so they stay null until a lookup, Tiles, Roads or TryValidate has run on this
        /// instance.
        /// </summary>
        private HexTerrain[] _terrains;
        private HexRoad[] _roads;
        private HexObject[] _objects;
        private HexCreature[] _creatures;
        private HexHero[] _heroes;
        private HexPlayer[] _players;

        private AudioPreset[] _audioPresets;

        // --- Dictionaries
        
        private Dictionary<ulong, HexTile> _tilesDict = new Dictionary<ulong, HexTile>();
        /// <summary>
        /// Indexes rebuilt by Validate. Tiles, objects, creatures and heroes are keyed by Uid,
        /// roads by their byte type and audio presets by asset name. When two assets share a key,
        /// the one loaded later overwrites the earlier one.
        /// </summary>
        private Dictionary<byte, HexRoad> _roadsDict = new Dictionary<byte, HexRoad>();
        private Dictionary<ulong, HexObject> _objectsDict = new Dictionary<ulong, HexObject>();
        private Dictionary<ulong, HexCreature> _creaturesDict = new Dictionary<ulong, HexCreature>();
        private Dictionary<ulong, HexHero> _heroesDict = new Dictionary<ulong, HexHero>();
        private Dictionary<string, AudioPreset> _audioPresetsDict = new Dictionary<string, AudioPreset>();

        private bool _isValid;

        // --- Static

        private static HashSet<HexDatabase> _databases = new HashSet<HexDatabase>();

        /// <summary>
        /// Takes the first HexDatabase returned by loading all of Resources and keeps it in a
        /// static field. Other database assets are never reached through Instance.
        /// </summary>
        public static HexDatabase Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = Resources.LoadAll<HexDatabase>(string.Empty)[0];
                }
                
                return _instance;
            }
        }

        // --- Getters

        public HexTerrain[] Terrains => _terrains;
        public HexObject[] Objects => _objects;
        public HexCreature[] Creatures => _creatures;
        public HexHero[] Heroes => _heroes;
        public HexPlayer[] Players => _players;
        
        public HexMask Mask => _mask;
        public Sprite ProximityTriggerIcon => _proximityTriggerIcon;
        public Sprite SpawnPointIcon => _spawnPointIcon;
        public Sprite MapZoneIcon => _mapZoneIcon;
        
        /// <summary>
        /// Each read builds a new array from the dictionary values, so changing the returned array
        /// does not affect the database.
        /// </summary>
        public HexTile[] Tiles
        {
            get
            {
                if (!IsValid())
                {
                    Validate();
                }
                
                return _tilesDict.Values.ToArray();
            }
        }
        
        public HexRoad[] Roads
        {
            get
            {
                if (!IsValid())
                {
                    Validate();
                }
                
                return _roadsDict.Values.ToArray();
            }
        }

        /// <summary>
        /// Enabled databases register in a static set, so Invalidate can reach every loaded
        /// instance, including ones never reached through Instance.
        /// </summary>
        private void OnEnable()
        {
            _databases.Add(this);
        }

        private void OnDisable()
        {
            _databases.Remove(this);
        }

        // --- Searches

        public HexTile GetTile(ulong uid)
        {
            // Rebuilds first if needed, and returns null for an unknown uid instead of throwing.
            if (!IsValid())
            {
                Validate();
            }
            
            return _tilesDict.TryGetValue(uid, out HexTile result) ? result : null;
        }
        
        public HexObject GetObject(ulong uid)
        {
            if (!IsValid())
            {
                Validate();
            }
            
            return _objectsDict.TryGetValue(uid, out HexObject result) ? result : null;
        }
        
        public HexCreature GetCreature(ulong uid)
        {
            if (!IsValid())
            {
                Validate();
            }
            
            return _creaturesDict.TryGetValue(uid, out HexCreature result) ? result : null;
        }
        
        public HexHero GetHero(ulong uid)
        {
            if (!IsValid())
            {
                Validate();
            }
            
            return _heroesDict.TryGetValue(uid, out HexHero result) ? result : null;
        }

        // --- Audio Presets

        public AudioPreset GetAudioPreset(string name)
        {
            // Matches the asset's own name, not its Resources path.
            if (!IsValid())
            {
                Validate();
            }
            
            return _audioPresetsDict.TryGetValue(name, out AudioPreset result) ? result : null;
        }
        
        // --- Roads

        public HexRoad GetRoad(byte type)
        {
            if (!IsValid())
            {
                Validate();
            }
            
            return _roadsDict.TryGetValue(type, out HexRoad result) ? result : null;
        }

        // --- Methods

        public bool TryValidate()
        {
            // Checks only the flag, unlike IsValid, and returns true when it performed a rebuild.
            if (!_isValid)
            {
                Validate();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only clears flags; each database reloads lazily on its next guarded access.
        /// </summary>
        public static void Invalidate()
        {
            foreach (HexDatabase database in _databases)
            {
                database._isValid = false;
            }
        }
        
        private void Validate()
        {
            // Clearing first means assets removed since the last build drop out instead of
            // lingering.
            _tilesDict.Clear();
            _roadsDict.Clear();
            _objectsDict.Clear();
            _creaturesDict.Clear();
            _heroesDict.Clear();
            _audioPresetsDict.Clear();
            
            // LoadAll with an empty path loads every asset of the type under any Resources folder.
            _terrains = Resources.LoadAll<HexTerrain>(string.Empty);
            _roads = Resources.LoadAll<HexRoad>(string.Empty);
            _objects = Resources.LoadAll<HexObject>(string.Empty);
            _creatures = Resources.LoadAll<HexCreature>(string.Empty);
            _heroes = Resources.LoadAll<HexHero>(string.Empty);
            _players = Resources.LoadAll<HexPlayer>(string.Empty);

            _audioPresets = Resources.LoadAll<AudioPreset>(string.Empty);
            
            foreach (HexTerrain terrain in _terrains)
            {
                // Tiles come only from terrains, so a tile listed in no terrain cannot be found by
                // GetTile.
                foreach (HexTile tile in terrain.Tiles)
                {
                    _tilesDict[tile.Uid] = tile;
                }
            }

            foreach (HexRoad road in _roads)
            {
                _roadsDict[road.Type] = road;
            }
            
            foreach (HexObject @object in _objects)
            {
                _objectsDict[@object.Uid] = @object;
            }

            foreach (HexCreature creature in _creatures)
            {
                _creaturesDict[creature.Uid] = creature;
            }
            
            foreach (HexHero hero in _heroes)
            {
                _heroesDict[hero.Uid] = hero;
            }

            foreach (AudioPreset audioPreset in _audioPresets)
            {
                _audioPresetsDict[audioPreset.name] = audioPreset;
            }
            
            _isValid = true;
        }
        
        private bool IsValid()
        {
            // Counts as valid only when the flag is set and at least one tile is indexed. With no
            // tiles, every guarded call runs Validate again.
            return _isValid && _tilesDict.Count > 0;
        }
    }
}
