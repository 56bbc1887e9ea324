/*
 * Shows a creature squad on the hex map as a group of unit views placed at fixed local slots under
 * one transform. Initialize builds the units once, and the movement, attack, hit and surrender
 * calls drive them with DOTween over the squad transform. A slot set to null marks a unit that was
 * killed or handed to another squad, so every loop skips nulls. MoveUnit moves views between
 * squads, and Surrender destroys the whole object when its tween ends.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace SOLNEVO
{
    public class HexCreatureSquadView : HexEntityView
    {
        private const float WALKING_TIME = 0.4f;
        
        /// <summary>
        /// Index i matches model unit i. Entries are nulled, never removed, so that index pairing
        /// holds.
        /// </summary>
        private List<HexCreatureSquadUnitView> _units = new List<HexCreatureSquadUnitView>();
        /// <summary>
        /// Local offsets for each unit slot. Their length caps how many unit views are made.
        /// </summary>
        [SerializeField]
        private Vector3[] _unitPositions;
        private Transform _transform;
        private HexCreatureSquadUnitView _unitViewPrefab;
        
        private Player _player;
        
        public override Bounds Bounds => new Bounds();

        public override Vector3 Position => _transform.position;

        public HexCreatureSquadUnitView UnitViewPrefab {
            set => _unitViewPrefab = value;
        }
        public Player Player => _player;

        /// <summary>
        /// A null _transform marks the first call. Later calls only refresh the ids and the
        /// position and do not rebuild units. UnitViewPrefab must be set before the first call.
        /// </summary>
        public override void Initialize(IEntityModelForView modelForView) {
            _uid = modelForView.Uid;
            _id = modelForView.Id;
            ICreatureSquadModelForView squadModel = modelForView as ICreatureSquadModelForView;
            if (_transform == null) {
                _transform = transform;
                _player = squadModel.Player;
                // With 5 model units and 3 slot positions, 3 views are made and units 3 and 4 have
                // no view.
                for (int i = 0, count = Mathf.Min(squadModel.Units.Count, _unitPositions.Length)
                ; i < count; i++) {
                    HexCreatureSquadUnitView unitView
                    = Instantiate(_unitViewPrefab, transform, false);
                    unitView.transform.localPosition = _unitPositions[i];
                    _units.Add(unitView);
                }
            }

            Move(modelForView.Position, Vector2.zero);
        }
        
        /// <summary>
        /// Kills tweens on the squad transform so a pending OnComplete does not fire after
        /// destruction.
        /// </summary>
        private void OnDestroy() {
            _transform.DOKill();
        }

        public void SetSelectionState(SquadSelectionState state) {
            _units.ForEach(u => {
                if (u != null) u.SetSelectionState(state);
            });
        }

        /// <summary>
        /// Snaps to the tile with no tween. Offset is not used here.
        /// </summary>
        public override void Move(Vector2Int position, Vector2 offset) {
            _transform.position = GetPosition(position);
        }

        public void Move(Vector2Int start, Vector2Int end, Action callback) {
            Vector3 startPosition = GetPosition(start);
            Vector3 endPosition = GetPosition(end);
            _units.ForEach(u => {
                if (u != null) {
                    u.StartWalking();
                    // Units face left when the target tile lies to the left.
                    u.SetFlipX(endPosition.x < startPosition.x);
                }
            });

            // Snaps to the start tile first so the tween always runs from a known point.
            _transform.position = startPosition;
            // Takes a fixed 0.4 s per call at constant speed. Units stop walking before the
            // callback runs.
            _transform.DOMove(endPosition, WALKING_TIME).SetEase(Ease.Linear).OnComplete(() => {
                _units.ForEach(u => {
                    if (u != null) u.EndWalking();
                });
                callback?.Invoke();
            });
        }

        /// <summary>
        /// Empties this slot and overwrites the other squad's slot. The view keeps its world
        /// position while reparented, then walks to the target slot's world point as computed at
        /// call time.
        /// </summary>
        public void MoveUnit(int index, HexCreatureSquadView other, int otherIndex) {
            HexCreatureSquadUnitView unitView = _units[index];
            _units[index] = null;
            other._units[otherIndex] = unitView;

            unitView.transform.SetParent(other._transform, true);
            Vector3 endPosition = other._transform.TransformPoint(other._unitPositions[otherIndex]);
            unitView.transform.DOMove(endPosition, WALKING_TIME).SetEase(Ease.Linear);
        }

        public void Attack(bool isLeftDirection) {
            _units.ForEach(u => {
                if (u != null) {
                    u.SetFlipX(isLeftDirection);
                    u.Attack();
                }
            });
        }

        /// <summary>
        /// Expects the model's Units to have at least as many entries as _units, aligned by index.
        /// A killed unit's slot is nulled so later hits skip it.
        /// </summary>
        public void Hit(ICreatureSquadModelForView modelForView) {
            for (int i = 0; i < _units.Count; i++) {
                HexCreatureSquadUnitView unitView = _units[i];
                if (unitView != null) {
                    if (modelForView.Units[i].Health <= 0) {
                        _units[i] = null;
                        unitView.Kill();
                    } else {
                        unitView.Hit();
                    }
                }
            }
        }

        /// <summary>
        /// Takes longer for longer trips. A distance of 1.5 gives 0.4 × 1.5 × 2 = 1.2 s. When the
        /// tween ends, the squad object is destroyed.
        /// </summary>
        public void Surrender(Vector2Int target) {
            Vector3 startPosition = _transform.position;
            Vector3 endPosition = GetPosition(target);
            _units.ForEach(u => {
                if (u != null) {
                    u.StartWalking();
                    u.SetFlipX(endPosition.x < startPosition.x);
                }
            });
            _transform.DOMove(endPosition, WALKING_TIME * Vector3.Distance(_transform.position, endPosition) * 2)
                .SetEase(Ease.Linear).OnComplete(() => {
                    Destroy(this.gameObject);
                });
        }
        
        private static Vector3 GetPosition(Vector2Int position) {
            // Tile position shifted 0.1 along negative z, the same for every squad placement.
            return HexHelper.GetTilePosition(position) + Vector3.back * 0.1f;
        }
    }
}
