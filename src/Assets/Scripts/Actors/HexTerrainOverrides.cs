/*
 * Stores weighted rules for swapping a tile of one terrain for a tile of another, grouped by
 * source and target terrain pairs. Each pair holds per-source-tile option lists whose weights are
 * normalized to sum to 100. Editing methods find or create sets and entries, seed them with equal
 * default weights, and renormalize after each change. At runtime GetOverrideTile looks up the set
 * for the tile's terrain and the target, and picks an option by weighted random draw, falling back
 * to the source tile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SOLNEVO
{
    [CreateAssetMenu(menuName = "Hex/Config/HexTerrainOverrides")]
    public class HexTerrainOverrides : ScriptableObject
    {
        [Serializable]
        public class TileOverrideOption
        {
            public HexTile targetTile;
            [Range(0, 100)]
            public int weight;
        }

        [Serializable]
        public class SourceTileOverride
        {
            public HexTile sourceTile;
            public List<TileOverrideOption> overrides = new List<TileOverrideOption>();
        }

        [Serializable]
        public class TerrainOverrideSet
        {
            public HexTerrain sourceTerrain;
            public HexTerrain targetTerrain;
            public List<SourceTileOverride> sourceTileOverrides = new List<SourceTileOverride>();
        }

        [SerializeField]
        private List<TerrainOverrideSet> _overrideSets = new List<TerrainOverrideSet>();

        private static HexTerrainOverrides _instance;

        public static HexTerrainOverrides Instance
        {
            get
            {
                // This caches the first HexTerrainOverrides found in any Resources folder. An
                // empty result makes the [0] index throw.
                if (_instance == null)
                    _instance = Resources.LoadAll<HexTerrainOverrides>("")[0];
                
                return _instance;
            }
        }

        public List<TerrainOverrideSet> GetOverrideSets()
        {
            // The returned list is a new one, so adding or removing entries in it leaves the
            // asset's list alone. The set objects inside are the same instances, so editing them
            // does change the asset.
            return new List<TerrainOverrideSet>(_overrideSets);
        }


        /// <summary>
        /// Replaces the options with one option per tile of the target terrain, each starting at
        /// 100 / tile count by integer division. For example, three tiles start at 33 each, and
        /// normalizing then moves the leftover 1 onto the first, giving 34, 33 and 33. If the
        /// target terrain has no tiles, the existing options are kept.
        /// </summary>
        public void AddDefaultOverride(SourceTileOverride sourceOverride, HexTerrain targetTerrain)
        {
            if (targetTerrain.Tiles.Length == 0) 
                return;

            sourceOverride.overrides.Clear();

            foreach (var tile in targetTerrain.Tiles)
            {
                sourceOverride.overrides.Add(new TileOverrideOption
                {
                    targetTile = tile,
                    weight = 100 / targetTerrain.Tiles.Length
                });
            }
            
            NormalizeWeights(sourceOverride);
        }
        
        public SourceTileOverride GetOrCreateSourceTileOverride(TerrainOverrideSet set, HexTile sourceTile)
        {
            // Null arguments return null rather than creating anything.
            if (set == null || sourceTile == null)
                return null;
    
            SourceTileOverride sourceOverride = set.sourceTileOverrides.Find(o => o.sourceTile == sourceTile);
            
            if (sourceOverride == null)
            {
                // A new entry is added to the set before being filled, so it is stored even if the
                // target terrain has no tiles and it stays empty.
                sourceOverride = new SourceTileOverride { sourceTile = sourceTile };
                set.sourceTileOverrides.Add(sourceOverride);
                AddDefaultOverride(sourceOverride, set.targetTerrain);
            }
    
            return sourceOverride;
        }

        public void NormalizeWeights(SourceTileOverride sourceOverride)
        {
            // Options pointing at no tile are dropped first, so they never receive weight.
            if (sourceOverride.overrides.Count == 0) return;

            // Remove null tiles
            sourceOverride.overrides.RemoveAll(o => o.targetTile == null);

            if (sourceOverride.overrides.Count == 0) return;

            int total = sourceOverride.overrides.Sum(o => o.weight);
            
            // When every weight is zero, the weight is spread evenly before scaling. For example,
            // three options get 33 each.
            if (total == 0)
            {
                int weightPerTile = 100 / sourceOverride.overrides.Count;
                foreach (var option in sourceOverride.overrides)
                    option.weight = weightPerTile;
                total = sourceOverride.overrides.Sum(o => o.weight);
            }

            // Weights are scaled in proportion and rounded. For example, 1 and 3 give a total of 4
            // and a scale of 25, which yields 25 and 75.
            float scale = 100f / total;
            foreach (var option in sourceOverride.overrides)
                option.weight = Mathf.RoundToInt(option.weight * scale);

            int currentSum = sourceOverride.overrides.Sum(o => o.weight);
            // Rounding can leave the sum a little off 100, and the first option absorbs the
            // difference, so the weights always end summing to exactly 100.
            if (currentSum != 100)
            {
                sourceOverride.overrides[0].weight += 100 - currentSum;
            }
        }

        public void RemoveTerrainOverride(HexTerrain source, HexTerrain target)
        {
            // Remove the entire override set
            _overrideSets.RemoveAll(set => set.sourceTerrain == source && set.targetTerrain == target);
    
            // After the matching sets are removed, the remaining sets with the same target terrain
            // also lose their per-tile entries whose source tile belongs to the source terrain.
            foreach (var set in _overrideSets)
            {
                set.sourceTileOverrides.RemoveAll(overrideObj =>
                    overrideObj.sourceTile.Terrain == source && set.targetTerrain == target);
            }
        }
        
        /// <summary>
        /// The result maps each source tile to its target tiles and weights for one terrain pair.
        /// Options without a tile are skipped, a repeated target tile keeps the later weight, and
        /// source tiles left with no options are omitted. A missing pair gives an empty dictionary.
        /// </summary>
        public Dictionary<HexTile, Dictionary<HexTile, int>> GetOverrideRules(HexTerrain source, HexTerrain target)
        {
            var result = new Dictionary<HexTile, Dictionary<HexTile, int>>();
            var set = _overrideSets.Find(s => s.sourceTerrain == source && s.targetTerrain == target);

            if (set != null)
            {
                foreach (var sourceOverride in set.sourceTileOverrides)
                {
                    var targetDict = new Dictionary<HexTile, int>();
                    foreach (var option in sourceOverride.overrides)
                    {
                        if (option?.targetTile != null)
                        {
                            targetDict[option.targetTile] = option.weight;
                        }
                    }

                    if (targetDict.Count > 0)
                    {
                        result[sourceOverride.sourceTile] = targetDict;
                    }
                }
            }

            return result;
        }

        public void AddTerrainOverride(HexTerrain source, HexTerrain target)
        {
            // Adding an existing pair again changes nothing, so each source and target pair
            // appears at most once through this path.
            if (!TerrainOverrideExists(source, target))
            {
                _overrideSets.Add(new TerrainOverrideSet 
                { 
                    sourceTerrain = source, 
                    targetTerrain = target 
                });
            }
        }
        
        public bool TerrainOverrideExists(HexTerrain source, HexTerrain target)
        {
            return _overrideSets.Exists(s => s.sourceTerrain == source && s.targetTerrain == target);
        }

        /// <summary>
        /// The source terrain comes from sourceTile.Terrain, which the tile only has once its
        /// terrain asset has been enabled. Any default options a new entry receives are cleared
        /// right away, and the given weights are then normalized to 100.
        /// </summary>
        public void SetOverrideRules(HexTile sourceTile, HexTerrain targetTerrain, Dictionary<HexTile, int> rules)
        {
            // Find or create appropriate override set
            var set = GetOrCreateOverrideSet(sourceTile.Terrain, targetTerrain);
            var sourceOverride = GetOrCreateSourceTileOverride(set, sourceTile);
            
            // Clear existing rules and apply new ones
            sourceOverride.overrides.Clear();
            foreach (var rule in rules)
            {
                sourceOverride.overrides.Add(new TileOverrideOption
                {
                    targetTile = rule.Key,
                    weight = rule.Value
                });
            }
            
            NormalizeWeights(sourceOverride);
        }

        public TerrainOverrideSet GetOrCreateOverrideSet(HexTerrain source, HexTerrain target)
        {
            var set = _overrideSets.Find(s => s.sourceTerrain == source && s.targetTerrain == target);
            if (set == null)
            {
                set = new TerrainOverrideSet
                {
                    sourceTerrain = source,
                    targetTerrain = target
                };
                _overrideSets.Add(set);
            }
            return set;
        }
        
        /// <summary>
        /// Returns the source tile itself when no set or entry exists, or when the entry has no
        /// options.
        /// </summary>
        public HexTile GetOverrideTile(HexTile sourceTile, HexTerrain targetTerrain)
        {
            // Find the relevant override set
            var set = _overrideSets.Find(s => 
                s.sourceTerrain == sourceTile.Terrain && 
                s.targetTerrain == targetTerrain);

            if (set == null) return sourceTile;

            // Find the source tile override
            var sourceOverride = set.sourceTileOverrides.Find(o => o.sourceTile == sourceTile);
            if (sourceOverride == null || sourceOverride.overrides.Count == 0)
                return sourceTile;

            // Weighted random selection
            int totalWeight = sourceOverride.overrides.Sum(o => o.weight);
            // The integer Random.Range excludes its upper bound, so rand runs from 0 to
            // totalWeight - 1. If the total is 0 it returns 0, no option matches, and the source
            // tile comes back.
            int rand = UnityEngine.Random.Range(0, totalWeight);

            // Each option takes a slice of the range as wide as its weight. For example, with
            // weights 34, 33 and 33 and rand 50, the first check fails (50 ≥ 34), rand drops to
            // 16, and the second option is returned.
            foreach (var option in sourceOverride.overrides)
            {
                if (rand < option.weight) return option.targetTile;
                rand -= option.weight;
            }

            return sourceTile; // Fallback
        }
    }
}
