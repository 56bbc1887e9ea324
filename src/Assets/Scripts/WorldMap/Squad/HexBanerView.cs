/*
 * Floating banner for a group of squad views. Each frame it follows the first squad view that has
 * not been destroyed. It shows the group's combined health as the bar's X scale, along with an
 * action icon and a selection tint, and it reports mouse hover. Initialize leaves it hidden until
 * Activate is called.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SOLNEVO
{
    public class HexBanerView : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer _renderer;
        [SerializeField] private Transform _healthBar;
        [SerializeField] private GameObject _actionIcon;
        [SerializeField] private Vector3 _offset = new Vector3(0, 0.35f, -0.2f);
        [SerializeField] private Color _selectionColor = new Color(1f, 0.9f, 0.3f);

        private List<HexCreatureSquadView> _squads;

        public void Initialize(IEnumerable<HexCreatureSquadView> squads) {
            _squads = squads.ToList();
            gameObject.SetActive(false);
            // Called directly to place the banner before its first frame, since an inactive object
            // gets no Update calls.
            Update();
        }

        private void Update() {
            HexCreatureSquadView squad = _squads.FirstOrDefault(s => s != null);
            if (squad != null) transform.position = squad.Position + _offset;
        }

        public void Activate() {
            gameObject.SetActive(true);
        }

        public void Destroy() {
            Destroy(gameObject);
        }

        public void UpdateHealth(List<ICreatureSquadModelForView> squads) {
            _healthBar.localScale = new Vector3(squads.Sum(s => s.Health) / squads.Sum(s => s.MaxHealth), 1, 1);
        }

        public void UpdateAction(bool hasAction) {
            _actionIcon.SetActive(hasAction);
        }

        public void SetSelectionState(SquadSelectionState state) {
            // None and Enemy keep the sprite white; every other state uses _selectionColor.
            _renderer.color = state is SquadSelectionState.None or SquadSelectionState.Enemy ? Color.white : _selectionColor;
        }

        public bool IsHovered() {
            Vector3 cursor = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            Bounds bounds = SpriteHelper.GetBounds(_renderer);
            // Only X and Y are tested against the sprite bounds, and an inactive banner never
            // counts as hovered.
            return gameObject.activeInHierarchy && cursor.x >= bounds.min.x && cursor.x <= bounds.max.x
                && cursor.y >= bounds.min.y && cursor.y <= bounds.max.y;
        }
    }
}
