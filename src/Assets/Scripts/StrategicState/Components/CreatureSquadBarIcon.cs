/*
 * Bar icon summing several squads: the first squad's creature icon, a health fill of total health
 * over total maximum, and the total count of live units.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SOLNEVO.Strategic
{
    public class CreatureSquadBarIcon : MonoBehaviour
    {
        [SerializeField] private Image _icon;
        [SerializeField] private Image _health;
        [SerializeField] private TMP_Text _count;

        public void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }

        public void Refresh(List<ICreatureSquadModelForView> squads, bool isSelf)
        {
            // The list must be non-empty; two squads at 30/50 and 20/50 fill to 50/100 = 0.5.
            _icon.sprite = HexDatabase.Instance.GetCreature(squads[0].Uid).Icon;
            _health.fillAmount = squads.Sum(s => s.Health) / squads.Sum(s => s.MaxHealth);
            _count.text = squads.Sum(s => s.AliveUnitCount).ToString();
        }
    }
}
