/*
 * Shows one icon for each creature squad of the hero selected in the map view. The bar is rebuilt
 * whenever a turn starts, the selected hero changes, or that hero's squads are modified. AddEvents
 * hooks these three sources and RemoveEvents unhooks them. Every handler ends in Refresh, which
 * asks the mediator for the hero's squads and reuses existing icons. It instantiates new icons
 * only when the squad list grows past the pool, and hides any that are left over.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SOLNEVO.Strategic
{
    public class CreatureSquadBar : MonoBehaviour, IEventReceiver
    {
        [SerializeField] private StrategicMapView _view;
        [SerializeField] private CreatureSquadBarIcon _iconPrefab;

        /// <summary>
        /// Icons are pooled. They are never destroyed, only hidden, so their count equals the
        /// largest squad count this bar has shown.
        /// </summary>
        private List<CreatureSquadBarIcon> _icons = new List<CreatureSquadBarIcon>();
        private List<ICreatureSquadModelForView> _squads = new List<ICreatureSquadModelForView>();
        /// <summary>
        /// Reused one-element list, so each icon's Refresh gets a list without a new allocation per
        /// squad.
        /// </summary>
        private List<ICreatureSquadModelForView> _temporarySquads = new List<ICreatureSquadModelForView>();

        void IEventReceiver.AddEvents()
        {
            var strategicEvents = StrategicGameMediator.Instance.EventManager.Get<IStrategicEvents>();
            strategicEvents.OnStartTurn += OnStartTurn;
            strategicEvents.OnHeroModifyCreatureSquads += OnHeroModifyCreatureSquads;
            _view.OnUpdateSelectedHero += OnUpdateSelectedHero;
        }

        void IEventReceiver.RemoveEvents()
        {
            var strategicEvents = StrategicGameMediator.Instance.EventManager.Get<IStrategicEvents>();
            strategicEvents.OnStartTurn -= OnStartTurn;
            strategicEvents.OnHeroModifyCreatureSquads -= OnHeroModifyCreatureSquads;
            _view.OnUpdateSelectedHero -= OnUpdateSelectedHero;
        }

        private void OnStartTurn(Player player)
        {
            Refresh();
        }

        private void OnHeroModifyCreatureSquads(ulong id)
        {
            // Changes to other heroes' squads are ignored.
            if (id == _view.SelectedHero.Id)
            {
                Refresh();
            }
        }

        private void OnUpdateSelectedHero(IHeroModelForView hero)
        {
            Refresh();
        }

        private void Refresh()
        {
            // Cleared first, so with no selected hero the list stays empty and the second loop
            // hides every icon.
            _squads.Clear();
            if (_view.SelectedHero != null)
            {
                StrategicGameMediator.Instance.GetAllSquads(_view.SelectedHero.Id, _squads);
            }

            for (int i = 0; i < _squads.Count; i++)
            {
                var squad = _squads[i];
                CreatureSquadBarIcon icon;

                if (i < _icons.Count)
                {
                    icon = _icons[i];
                }
                else
                {
                    icon = Instantiate(_iconPrefab, transform);
                    _icons.Add(icon);
                }

                icon.SetActive(true);
                _temporarySquads.Clear();
                _temporarySquads.Add(squad);
                icon.Refresh(_temporarySquads, true);
            }

            // For example, with 5 pooled icons and 3 squads, icons 3 and 4 are hidden.
            for (int i = _squads.Count; i < _icons.Count; i++)
            {
                _icons[i].SetActive(false);
            }
        }
    }
}
