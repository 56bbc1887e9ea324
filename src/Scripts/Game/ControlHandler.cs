/*
 * Turns mouse input into flags that each last one frame. A left press whose pointer moves more
 * than 10 pixels from where it went down becomes a drag, flagged on the frame it starts and on the
 * frame the button is released; any other left release counts as a click. Update clears the flags
 * first. Its execution order of -100 runs it before default-order scripts, so those scripts read
 * this frame's values.
 */
using UnityEngine;

namespace SOLNEVO
{
    [DefaultExecutionOrder(-100)]
    public class ControlHandler : MonoBehaviour
    {
        private const float DRAG_THRESHOLD = 10f;
        private static ControlHandler _instance;

        private Vector3 _pressPosition;
        private bool _isDragging;

        public static ControlHandler Instance => _instance;
        public bool WasLeftClicked { get; private set; }
        public bool WasRightClicked { get; private set; }
        public bool IsLeftPressed => Input.GetMouseButton(0);
        public bool IsStartingDragging { get; private set; }
        public bool IsEndingDragging { get; private set; }

        private void Awake()
        {
            _instance = this;
        }

        private void Update()
        {
            WasLeftClicked = false;
            WasRightClicked = Input.GetMouseButtonDown(1);
            IsStartingDragging = false;
            IsEndingDragging = false;

            if (Input.GetMouseButtonDown(0))
            {
                _pressPosition = Input.mousePosition;
            }

            if (Input.GetMouseButton(0) && !_isDragging && (Input.mousePosition - _pressPosition).magnitude > DRAG_THRESHOLD)
            {
                _isDragging = true;
                IsStartingDragging = true;
            }

            if (Input.GetMouseButtonUp(0))
            {
                WasLeftClicked = !_isDragging;
                IsEndingDragging = _isDragging;
                _isDragging = false;
            }
        }
    }
}
