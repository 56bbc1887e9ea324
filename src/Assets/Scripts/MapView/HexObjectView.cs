/*
 * View for a map object: it adds its own sprite renderer on Awake, picks the sprite from the
 * object's database entry and the terrain under it, and swaps the shared material for selection
 * states.
 */
using UnityEngine;

namespace SOLNEVO
{
    public class HexObjectView : HexEntityView
    {
        private SpriteRenderer _renderer;

        public override Bounds Bounds => SpriteHelper.GetBounds(_renderer);

        private void Awake() {
            _renderer = gameObject.AddComponent<SpriteRenderer>();
            _renderer.sortingOrder = SortingOrder.ENTITY;
            _renderer.sharedMaterial = HexMaterials.Instance.ObjectMaterial;
        }

        public override void Refresh(HexMapView mapView) {
            // Base refresh runs first so position and uid are current; the terrain lookup needs
            // the terrain view's UpdateTiles to have run.
            base.Refresh(mapView);
            _renderer.sprite = HexDatabase.Instance.GetObject(_uid).GetSprite(mapView.TerrainView.GetTerrain(mapView.Map.Model.GetEntity(_id).Position));
        }

        public void SetSelectionState(ObjectSelectionState state) {
            switch (state) {
            case ObjectSelectionState.Reachable:
                _renderer.sharedMaterial = HexMaterials.Instance.ObjectReachableMaterial;
                break;
            case ObjectSelectionState.Hovered:
                _renderer.sharedMaterial = HexMaterials.Instance.ObjectHoveredMaterial;
                break;
            default:
                _renderer.sharedMaterial = HexMaterials.Instance.ObjectMaterial;
                break;
            }
        }
    }
}
