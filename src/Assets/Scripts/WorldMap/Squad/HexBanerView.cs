using System;
using System.Collections.Generic;
using UnityEngine;

namespace SOLNEVO
{
    public class HexBanerView : MonoBehaviour
    {
        public void Initialize(IEnumerable<HexCreatureSquadView> squads) {
            throw new NotImplementedException();
        }

        public void Activate() {
            throw new NotImplementedException();
        }

        public void Destroy() {
            Destroy(gameObject);
        }

        public void UpdateHealth(List<ICreatureSquadModelForView> squads) {
            throw new NotImplementedException();
        }

        public void UpdateAction(bool hasAction) {
            throw new NotImplementedException();
        }

        public void SetSelectionState(SquadSelectionState state) {
            throw new NotImplementedException();
        }

        public bool IsHovered() {
            throw new NotImplementedException();
        }
    }
}
