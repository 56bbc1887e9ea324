/*
 * Drives one creature's sprite within a squad. Its renderer's shared material is swapped by
 * selection state, and animator parameters are set for walking, dying, attacking and being hit.
 * The material found in Awake is kept as the default, so the None state restores it.
 */
using UnityEngine;

namespace SOLNEVO
{
    public class HexCreatureSquadUnitView : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer _renderer;
        [SerializeField] private Material _enemyMaterial;
        [SerializeField] private Material _attackableEnemyMaterial;
        [SerializeField] private Material _hoverMaterial;
        [SerializeField] private Material _hoverEnemyMaterial;
        [SerializeField] private Material _selectionMaterial;
        [SerializeField] private Animator _animator;
        
        private Material _defaultMaterial;

        /// <summary>
        /// Parameter hashes are computed once and shared by all instances, which avoids string
        /// lookups on each call.
        /// </summary>
        private static int _isMovingId = Animator.StringToHash("IsMoving");
        private static int _isAliveId = Animator.StringToHash("IsAlive");
        private static int _isAttackingId = Animator.StringToHash("IsAttacking");
        private static int _isHitId = Animator.StringToHash("IsHit");

        private void Awake() {
            // Captured before any selection state is applied, so None can restore the prefab's own
            // material.
            _defaultMaterial = _renderer.sharedMaterial;
            _renderer.sortingOrder = SortingOrder.ENTITY;
        }

        /// <summary>
        /// Assigns shared materials, so no per-instance material copy is made. Unlisted states
        /// leave the current material unchanged.
        /// </summary>
        public void SetSelectionState(SquadSelectionState state) {
            switch (state) {
            case SquadSelectionState.None:
                _renderer.sharedMaterial = _defaultMaterial;
                break;
            case SquadSelectionState.AttackableEnemy:
                _renderer.sharedMaterial = _attackableEnemyMaterial;
                break;
            case SquadSelectionState.Hovered:
                _renderer.sharedMaterial = _hoverMaterial;
                break;
            case SquadSelectionState.HoveredEnemy:
                _renderer.sharedMaterial = _hoverEnemyMaterial;
                break;
            case SquadSelectionState.Selected:
                _renderer.sharedMaterial = _selectionMaterial;
                break;
            case SquadSelectionState.Enemy:
                _renderer.sharedMaterial = _enemyMaterial;
                break;
            default:
                break;
            }
        }

        public void SetFlipX(bool flip) {
            _renderer.flipX = flip;
        }

        /// <summary>
        /// IsMoving stays set until EndWalking clears it.
        /// </summary>
        public void StartWalking() {
            _animator.SetBool(_isMovingId, true);
        }

        public void EndWalking() {
            _animator.SetBool(_isMovingId, false);
        }

        /// <summary>
        /// Reparents to the grandparent while keeping the world placement, so the dying unit no
        /// longer sits under its direct parent. It then clears IsAlive and sets a fixed sorting
        /// order.
        /// </summary>
        public void Kill() {
            transform.SetParent(transform.parent.parent, true);
            _animator.SetBool(_isAliveId, false);
            _renderer.sortingOrder = 4;
        }

        /// <summary>
        /// Attack and Hit fire one-shot triggers, unlike the walking flag, which holds its value.
        /// </summary>
        public void Attack() {
            _animator.SetTrigger(_isAttackingId);
        }

        public void Hit() {
            _animator.SetTrigger(_isHitId);
        }
    }
}
