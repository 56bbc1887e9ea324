/*
 * Holds the sprites used to draw a hex cell's six edges, its plain and large ground, and its
 * selection overlay, all assigned in the inspector. Callers pick an edge sprite by direction
 * through GetSprite and read the other four through their own getters.
 */
using UnityEngine;

namespace SOLNEVO
{
    [CreateAssetMenu(menuName = "Hex/Mask")]
    public class HexMask : ScriptableObject
    {
        [SerializeField] private Sprite _northWest;
        [SerializeField] private Sprite _northEast;
        [SerializeField] private Sprite _east;
        [SerializeField] private Sprite _southEast;
        [SerializeField] private Sprite _southWest;
        [SerializeField] private Sprite _west;
        [SerializeField] private Sprite _ground;
        [SerializeField] private Sprite _bigGround;
        [SerializeField] private Sprite _selection;

        public Sprite GetSprite(HexDirection direction)
        {
            // Each of the six named directions maps to its own field. Any other HexDirection value
            // falls to the default branch and gets null, so callers must handle a missing sprite.
            switch (direction)
            {
                case HexDirection.NorthWest: return _northWest;
                case HexDirection.NorthEast: return _northEast;
                case HexDirection.East: return _east;
                case HexDirection.SouthEast: return _southEast;
                case HexDirection.SouthWest: return _southWest;
                case HexDirection.West: return _west;
                default: return null;
            }
        }
        
        public Sprite GetGroundSprite()
        {
            return _ground;
        }

        public Sprite GetBigGroundSprite()
        {
            return _bigGround;
        }

        public Sprite GetSelectionSprite()
        {
            return _selection;
        }
    }
}
