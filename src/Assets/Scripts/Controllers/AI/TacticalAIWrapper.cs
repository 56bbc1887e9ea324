/*
 * Plays an AI player's turn: when a turn starts for the controller's player, a coroutine executes
 * the controller's tasks through the mediator one at a time, waiting for each to finish, then ends
 * the turn.
 */
using System.Collections;
using UnityEngine;

namespace SOLNEVO.Tactical {
    public class TacticalAIWrapper : MonoBehaviour {
        private TacticalAIController _controller;

        /// <summary>
        /// Must run before the first OnStartTurn event, because OnStartTurn reads
        /// _controller.Player.
        /// </summary>
        public void Initialize(Savefile.MapData mapData, Player player) {
            _controller = new TacticalAIController(mapData, player);
        }

        void Start() {
            TacticalGameMediator.Instance.EventManager.Get<ITacticalEvents>().OnStartTurn += OnStartTurn;
        }

        private void OnDestroy() {
            TacticalGameMediator.Instance.EventManager.Get<ITacticalEvents>().OnStartTurn -= OnStartTurn;
        }

        private void OnStartTurn(Player player){
            if(player == _controller.Player) {
                StartCoroutine(ExecuteCoroutine());
            }
        }

        IEnumerator ExecuteCoroutine() {
            // Defers planning to a later frame, outside the event dispatch that started the turn.
            yield return null;
            _controller.PrepareTaskQueue();
            AITask task;
            while((task = _controller.GetNextTask()) != null) {
                bool canContinue = false;
                // The callback sets canContinue, and the loop below polls it each frame, so the
                // next task starts only after this one finishes.
                TacticalGameMediator.Instance.ExecuteAITask(task, () => canContinue = true);
                while(!canContinue) yield return null;
            }
            TacticalGameMediator.Instance.EndTurn(_controller.Player);
        }
    }
}
