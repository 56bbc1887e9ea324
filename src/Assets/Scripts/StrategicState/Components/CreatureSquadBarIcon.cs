using System;
using System.Collections.Generic;
using UnityEngine;

namespace SOLNEVO.Strategic
{
    public class CreatureSquadBarIcon : MonoBehaviour
    {
        public void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }

        public void Refresh(List<ICreatureSquadModelForView> squads, bool isSelf)
        {
            throw new NotImplementedException();
        }
    }
}
