/*
 * Base view for a map entity: Initialize copies uid and id from a model and places the transform
 * on its tile, and Refresh re-reads the model from the map by id to reposition it and show or hide
 * it.
 */
using UnityEngine;

namespace SOLNEVO
{
    public abstract class HexEntityView : MonoBehaviour
    {
        protected ulong _uid;
        protected ulong _id;

        public ulong Uid => _uid;
        public ulong Id => _id;
        public abstract Bounds Bounds { get; }
        public virtual Vector3 Position => transform.position;

        public virtual void Initialize(IEntityModelForView modelForView) {
            _uid = modelForView.Uid;
            _id = modelForView.Id;
            // Only object models supply an offset; every other model is placed with a zero offset.
            Move(modelForView.Position, modelForView is IObjectModelForView objectModel ? objectModel.Offset : Vector2.zero);
        }

        public virtual void Move(Vector2Int position, Vector2 offset) {
            transform.position = HexHelper.GetTilePosition(position, offset);
        }

        public virtual void Refresh(HexMapView mapView) {
            HexEntityModel model = mapView.Map.Model.GetEntity(_id);
            Initialize(model);
            SetActive(model.Enabled);
        }

        public void Destroy() {
            Destroy(gameObject);
        }

        public void SetActive(bool active) {
            gameObject.SetActive(active);
        }
    }
}
