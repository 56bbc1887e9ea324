/*
 * Keeps Unity views in step with a HexMap: one terrain view, plus one entity view per model
 * entity, held in a dictionary keyed by entity id. Enabling the component or calling SetMap
 * destroys every child object, resubscribes to the map's events and rebuilds everything. Between
 * full rebuilds the event handlers create, move, change, toggle and destroy single entity views.
 * UpdateAll is the common rebuild path: it resubscribes, then rebuilds terrain, then reconciles
 * entities. Nothing rebuilds while no map is set or while _updates_paused is true.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SOLNEVO
{
    [DisallowMultipleComponent]
    public class HexMapView : MonoBehaviour
    {
        /// <summary>
        /// Serialized so the map reference is saved with the scene or prefab, but hidden from the
        /// inspector.
        /// </summary>
        [SerializeField, HideInInspector]
        protected HexMap _map;
        protected bool _updates_paused;
        /// <summary>
        /// One view per entity id. OnEntityCreate and UpdateObjects fill it, and OnEntityDestroy,
        /// UpdateObjects and Clear remove entries.
        /// </summary>
        protected readonly Dictionary<ulong, HexEntityView> _entities = new Dictionary<ulong, HexEntityView>();

        protected IMapEvents _events;
        protected IControllerLocker _locker;
        protected HexTerrainView _terrain;

        private static string LOCK = "MapViewLock";

        public HexMap Map => _map;
        public Dictionary<ulong, HexEntityView> Entities => _entities;
        public HexTerrainView TerrainView => _terrain;

        /// <summary>
        /// Clear runs before UpdateAll, so child objects left from an earlier enable are destroyed
        /// before views are rebuilt.
        /// </summary>
        protected virtual void OnEnable() {
            Clear();
            UpdateAll();
        }

        protected virtual void OnDisable() {
            RemoveEvents();
        }

        /// <summary>
        /// Subscribes only when both a map and an event source are set. UpdateAll calls
        /// RemoveEvents first, so handlers are never attached twice.
        /// </summary>
        protected virtual void AddEvents() {
            if (_map == null) return;
            IMapEvents events = _events;
            if (events != null) {
                events.OnEntityCreate += OnEntityCreate;
                events.OnEntityMove += OnEntityMove;
                events.OnEntityDestroy += OnEntityDestroy;
                events.OnEntityChange += OnEntityChange;
                events.OnEntitySetActive += OnEntitySetActive;
                events.OnHexTerrainChanged += OnHexTerrainChanged;
            }
        }

        /// <summary>
        /// Removing a delegate that was never added does nothing in C#, so this is harmless when
        /// AddEvents bailed out.
        /// </summary>
        protected virtual void RemoveEvents() {
            if (_map == null) return;
            IMapEvents events = _events;
            if (events != null) {
                events.OnEntityCreate -= OnEntityCreate;
                events.OnEntityMove -= OnEntityMove;
                events.OnEntityDestroy -= OnEntityDestroy;
                events.OnEntityChange -= OnEntityChange;
                events.OnEntitySetActive -= OnEntitySetActive;
                events.OnHexTerrainChanged -= OnHexTerrainChanged;
            }
        }

        /// <summary>
        /// A null from the factory leaves no dictionary entry, and UpdateObjects checks for that
        /// case. The view is refreshed against this map view before it is stored under the model's
        /// id.
        /// </summary>
        private void OnEntityCreate(IEntityModelForView modelForView) {
            HexEntityView hexEntityView = HexEntityViewFactory.Create(transform, modelForView, _map.IsStrategic);
            if (hexEntityView != null) {
                hexEntityView.Refresh(this);
                _entities[modelForView.Id] = hexEntityView;
            }
        }

        private void OnEntityMove(ulong id, Vector2Int position, Vector2 offset) {
            if (_entities.TryGetValue(id, out HexEntityView entityView)) {
                entityView.Move(position, offset);
            }
        }

        /// <summary>
        /// The id is removed from the dictionary before the view is destroyed, so later lookups
        /// never return a destroyed view.
        /// </summary>
        private void OnEntityDestroy(ulong id) {
            if (_entities.TryGetValue(id, out HexEntityView entity)) {
                _entities.Remove(id);
                entity.Destroy();
            }
        }

        /// <summary>
        /// Ids without a view are ignored. Change events do not create missing views.
        /// </summary>
        private void OnEntityChange(IEntityModelForView modelForView) {
            if (_entities.TryGetValue(modelForView.Id, out HexEntityView entityView)) {
                entityView.Initialize(modelForView);
            }
        }

        private void OnEntitySetActive(ulong id, bool active) {
            if (_entities.TryGetValue(id, out HexEntityView entityView)) {
                entityView.SetActive(active);
            }
        }

        /// <summary>
        /// Any terrain change runs a full UpdateAll, which also resubscribes events and reconciles
        /// entities.
        /// </summary>
        private void OnHexTerrainChanged() {
            UpdateAll();
        }

        public Vector2Int GetHexPosition(Vector3 worldPosition) {
            // Converts the point into this object's local space first, so the map's own position,
            // rotation and scale do not shift the hex lookup.
            worldPosition = transform.InverseTransformPoint(worldPosition);
            return HexHelper.GetHexPosition(worldPosition);
        }

        public Bounds GetRendererBounds() {
            return _terrain.Bounds;
        }

        /// <summary>
        /// Clear and RemoveEvents run while the old map and event source are still assigned, so the
        /// old source is unsubscribed before it is replaced.
        /// </summary>
        public void SetMap(HexMap hexMap, IMapEvents events = null, IControllerLocker locker = null) {
            Clear();
            RemoveEvents();
            _map = hexMap;
            _events = events;
            _locker = locker;
            UpdateAll();
        }

        public void UpdateAll() {
            RemoveEvents();
            AddEvents();
            UpdateTerrain();
            UpdateObjects();
        }

        public void UpdateTerrain() {
            if (_map == null || _updates_paused) {
                return;
            }
            // The model is initialized and validated before tiles are built. The terrain component
            // is added the first time and reused afterwards.
            _map.Model.Initialize();
            _map.Model.Validate();
            if (_terrain == null) _terrain = gameObject.AddComponent<HexTerrainView>();
            _terrain.Initialize(_map);
            _terrain.UpdateTiles();
        }

        /// <summary>
        /// Reconciles views with the model in two passes. The first pass creates missing views,
        /// refreshes every view and records the ids it saw. The second pass destroys views whose id
        /// was not seen. Example: with views for ids 1, 2, 3 and model ids 2, 3, 4, view 4 is
        /// created, views 2, 3 and 4 are refreshed, and view 1 is destroyed.
        /// </summary>
        public void UpdateObjects() {
            if (_map == null || _updates_paused) {
                return;
            }
            HashSet<ulong> existingObjects = new HashSet<ulong>();
            foreach (var item in _map.Model.GetEnumerable(true)) {
                if (!_entities.TryGetValue(item.Id, out HexEntityView view)) {
                    OnEntityCreate(item);
                    if (!_entities.TryGetValue(item.Id, out view)) {
                        continue;
                    }
                }
                view.Refresh(this);
                existingObjects.Add(item.Id);
            }

            // ToArray takes a snapshot, because the dictionary is modified inside the loop.
            foreach (var entity in _entities.Where(v => !existingObjects.Contains(v.Key)).ToArray()) {
                _entities.Remove(entity.Key);
                if (entity.Value != null) entity.Value.Destroy();
            }
        }

        public void Clear() {
            // The result includes this object's own transform, which is skipped, and includes
            // inactive children. Destroy is used only in play mode; in the editor DestroyImmediate
            // is used instead.
            foreach (Transform child in GetComponentsInChildren<Transform>(true)) {
                if (child != transform) {
                    if (Application.isPlaying) {
                        Destroy(child.gameObject);
                    } else {
                        DestroyImmediate(child.gameObject);
                    }
                }
            }
            _entities.Clear();
            if (_terrain != null) {
                _terrain.Clear();
            }
        }
    }
}
