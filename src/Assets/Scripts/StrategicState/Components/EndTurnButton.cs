/*
 * Enables the end-turn button only while the local player owns the current turn and no input lock
 * is held. It follows turn changes through the mediator's strategic events and asks the mediator
 * to end the turn on click.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SOLNEVO.Strategic
{
    public class EndTurnButton : MonoBehaviour
    {
        [SerializeField] private Button _button;

        private bool _isActive;

        private void Start()
        {
            // Seeds the flag from the current player before subscribing, so a turn already under
            // way is reflected.
            OnStartTurn(StrategicGameMediator.Instance.CurrentPlayer);
            var strategicEvents = StrategicGameMediator.Instance.EventManager.Get<IStrategicEvents>();
            strategicEvents.OnStartTurn += OnStartTurn;
            strategicEvents.OnEndTurn += OnEndTurn;
        }

        private void Update()
        {
            // Recomputed each frame because the input lock can change without any event reaching
            // this component.
            _button.interactable = !InputLock.IsLock && _isActive;
        }

        private void OnDestroy()
        {
            var strategicEvents = StrategicGameMediator.Instance.EventManager.Get<IStrategicEvents>();
            strategicEvents.OnStartTurn -= OnStartTurn;
            strategicEvents.OnEndTurn -= OnEndTurn;
        }

        public void OnClick()
        {
            if (!InputLock.IsLock)
            {
                StrategicGameMediator.Instance.EndPlayerTurn();
            }
        }

        private void OnStartTurn(Player player)
        {
            _isActive = player == StrategicGameMediator.Instance.SelfPlayer;
        }

        private void OnEndTurn(Player player)
        {
            _isActive = false;
        }
    }
}
