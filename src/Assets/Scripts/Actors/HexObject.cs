/*
 * Defines a placeable map object asset, plus static helpers that pack and unpack its per-cell
 * interaction masks. Each entry of the object's interaction mask pairs an offset with an int whose
 * low byte is a HexObjectMask type. Bits 8–13 flag six neighbour tiles for entering, and bits
 * 16–21 flag the same six for leaving. HexObject supplies a sprite per terrain, and
 * HexObjectMaskHelper reads, toggles, cycles and seeds those bit fields.
 */
using System;
using UnityEngine;

namespace SOLNEVO
{
    [CreateAssetMenu(menuName = "Hex/Object")]
    public class HexObject : HexUniqueScriptableObject
    {
        [SerializeField] private bool _isAligned = true;
        /// <summary>
        /// Per-terrain sprite choices. Entries with a null sprite are skipped by both sprite
        /// lookups.
        /// </summary>
        [SerializeField] private KeyValue<HexTerrain, Sprite>[] _variants;
        [SerializeField] private KeyValue<Vector2Int, int>[] _interactionMask;
        [SerializeField] private Vector2 _offset;
        [SerializeField] private int _shadowGroup;
        [SerializeField] private Vector4 _shadowOffset;
        [SerializeReference] private BaseInteraction _interaction;
        [SerializeField] private AudioPreset _interactionSfx;
        [SerializeField] private AudioPreset _disableSfx;

        public bool IsAligned => _isAligned;
        public KeyValue<Vector2Int, int>[] InteractionMask => _interactionMask;
        public Vector2 Offset => _offset;
        public int ShadowGroup => _shadowGroup;
        public Vector4 ShadowOffset => _shadowOffset;
        public BaseInteraction Interaction => _interaction;
        public AudioPreset InteractionSfx => _interactionSfx;
        public AudioPreset DisableSfx => _disableSfx;

        public Sprite AnySprite
        {
            get
            {
                // The result is the first variant whose sprite is non-null, or null when there are
                // no variants or all of their sprites are empty.
                if (_variants == null)
                    return null;
                
                if (_variants.Length == 0)
                    return null;

                foreach (var variant in _variants)
                    if (variant.Value != null)
                        return variant.Value;

                return null;
            }
        }

        public Sprite GetSprite(HexTerrain terrain)
        {
            // An exact terrain match with a sprite wins. Otherwise the first usable sprite of any
            // terrain is used, so an object still draws on terrains it has no entry for.
            foreach (var variant in _variants)
                if (variant.Key == terrain && variant.Value != null)
                    return variant.Value;

            return AnySprite;
        }
    }
    

    public static class HexObjectMaskHelper
    {
        private static int FIRST_BYTE_MASK  = 0b11111111;
        private static int SECOND_BYTE_MASK = 0b1111111100000000;
        private static int THIRD_BYTE_MASK  = 0b111111110000000000000000;
        
        /// <summary>
        /// Only the low byte is kept, so the tile bits above it never affect the type. For example,
        /// 0x270001 gives type 1.
        /// </summary>
        public static HexObjectMask GetType(int mask)
        {
            return (HexObjectMask)(mask & FIRST_BYTE_MASK);
        }

        /// <summary>
        /// The enter flags sit 8 bits up and the leave flags 16 bits up. After the shift, bits 0–5
        /// fill tilesData[0..5], so the array must hold at least six items.
        /// </summary>
        public static void GetTilesData(int interactionMask, bool isEnter, bool[] tilesData)
        {
            int shift = isEnter ? 8 : 16;
            
            int raw = interactionMask >> shift;

            tilesData[0] = (raw & (1 << 0)) > 0;
            tilesData[1] = (raw & (1 << 1)) > 0;
            tilesData[2] = (raw & (1 << 2)) > 0;
            tilesData[3] = (raw & (1 << 3)) > 0;
            tilesData[4] = (raw & (1 << 4)) > 0;
            tilesData[5] = (raw & (1 << 5)) > 0;
        }
        
        public static bool[] GetTilesData(int interactionMask, bool isEnter)
        {
            // A convenience overload that allocates a fresh six-slot array for each call.
            bool[] data = new bool[6];
            
            GetTilesData(interactionMask, isEnter, data);

            return data;
        }

        /// <summary>
        /// Sets or clears one bit, shift + index. For example, index 2 with isEnter true touches
        /// bit 10 (0x400), and with isEnter false it touches bit 18. Only indices 0–5 land in the
        /// bits that GetTilesData reads.
        /// </summary>
        public static int ModifyTilesData(int index, int interactionMask, bool isEnter, bool enabled)
        {
            int shift = isEnter ? 8 : 16;

            if (enabled) 
                return interactionMask | 1 << (shift + index);
            else 
                return interactionMask &~ (1 << (shift + index));
        }

        public static int SwitchMaskModeToNext(int interactionMask)
        {
            // Cycles the type through 0, 1, 2, 3 and then back to 0. The result holds only the
            // type byte, because the tile bits are not carried over.
            int type = (interactionMask & FIRST_BYTE_MASK) + 1;
            return type % 4;
        }

        public static bool IsTileDataEmpty(int interactionMask)
        {
            // Any set bit at position 8 or higher, whether enter, leave or beyond, counts as
            // non-empty.
            return (interactionMask >> 8) == 0;
        }

        public static int GetDefaultTileData(int interactionMask)
        {
            switch (GetType(interactionMask))
            {
                case HexObjectMask.Visitable:
                    // 0x27 sets bits 0, 1, 2 and 5, so tiles 0, 1, 2 and 5 are flagged both for
                    // entering (0x2700) and for leaving (0x270000). The bits are OR-ed in, so
                    // existing flags stay set.
                    return interactionMask | 0x2700 | 0x270000;

                case HexObjectMask.BlockVisitable:
                    // All six enter bits (0x3f00) are set, and no leave bits are added.
                    return interactionMask | 0x3f00;
                
                default:
                    return interactionMask;
            }
        }
    }
}
