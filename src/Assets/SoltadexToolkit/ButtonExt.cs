/*
 * Extends the UI Button with two serializable hover events that fire when the pointer enters and
 * leaves the button, on top of the normal Button pointer handling.
 */
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;

namespace SOLNEVO
{
    public class ButtonExt : Button
    {
        [System.Serializable]
        public class ButtonHoveredEvent : UnityEvent {}

        [SerializeField]
        private ButtonHoveredEvent _onHoverBegin = new ButtonHoveredEvent();
        [SerializeField]
        private ButtonHoveredEvent _onHoverEnd = new ButtonHoveredEvent();

        public ButtonHoveredEvent onHoverBegin { get => _onHoverBegin; set => _onHoverBegin = value; }
        public ButtonHoveredEvent onHoverEnd { get => _onHoverEnd; set => _onHoverEnd = value; }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            // The base handling runs before the hover listeners are invoked.
            base.OnPointerEnter(eventData);
            onHoverBegin?.Invoke();
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            onHoverEnd?.Invoke();
        }
    }
}
