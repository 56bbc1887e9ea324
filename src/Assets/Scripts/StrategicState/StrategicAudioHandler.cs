/*
 * Plays strategic-map audio in response to game events. This covers a jingle at each new day after
 * the first, a footstep for the selected hero based on terrain, and interaction and disable sounds
 * for map objects. It also sets an ambience track based on the terrain around the selected hero.
 * Ambience changes go through a delayed DOTween call kept in _switchAmbienceTween, so a newer
 * change or a battle start can kill a pending switch. _terrainAmbience holds the last ambience
 * requested, so the same track is not queued twice in a row.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SOLNEVO.Strategic
{
    public class StrategicAudioHandler : MonoBehaviour, IEventReceiver
    {
        /// <summary>
        /// Seconds between choosing a new ambience and starting it.
        /// </summary>
        private const float SWITCH_AMBIENCE_DELAY = 2f;

        [SerializeField] private StrategicMapView _view;
        private string _terrainAmbience;
        private Tween _switchAmbienceTween;

        void IEventReceiver.AddEvents()
        {
            var strategicEvents = StrategicGameMediator.Instance.EventManager.Get<IStrategicEvents>();
            strategicEvents.OnStartBattle += OnStartBattle;
            strategicEvents.OnStartDay += OnStartDay;
            strategicEvents.OnHeroWalk += OnHeroWalk;
            strategicEvents.OnHeroEndWalk += OnHeroEndWalk;
            strategicEvents.OnHeroInteract += OnHeroInteract;
            StrategicGameMediator.Instance.EventManager.Get<IMapEvents>().OnEntitySetActive += OnEntitySetActive;
            _view.OnUpdateSelectedHero += OnUpdateSelectedHero;
        }

        void IEventReceiver.RemoveEvents()
        {
            var strategicEvents = StrategicGameMediator.Instance.EventManager.Get<IStrategicEvents>();
            strategicEvents.OnStartBattle -= OnStartBattle;
            strategicEvents.OnStartDay -= OnStartDay;
            strategicEvents.OnHeroWalk -= OnHeroWalk;
            strategicEvents.OnHeroEndWalk -= OnHeroEndWalk;
            strategicEvents.OnHeroInteract -= OnHeroInteract;
            StrategicGameMediator.Instance.EventManager.Get<IMapEvents>().OnEntitySetActive -= OnEntitySetActive;
            _view.OnUpdateSelectedHero -= OnUpdateSelectedHero;
        }

        private void OnStartBattle(HexMap map, ulong heroId, ulong enemyId, HexCreatureSquadModel[] enemySquads, bool canRetry, Player beginer, System.Action<BattleData> callback)
        {
            // Cleared so that the next selection or walk end queues ambience again, even on
            // unchanged terrain.
            _terrainAmbience = null;

            if (_switchAmbienceTween != null && _switchAmbienceTween.IsActive() && _switchAmbienceTween.IsPlaying())
            {
                _switchAmbienceTween.Kill();
            }
        }

        private void OnStartDay(int day)
        {
            if (day > 1)
            {
                string sound;

                // Month is tested first because every multiple of 28 is also a multiple of 7. Day
                // 28 plays NewMonthSfx, day 14 plays NewWeekSfx, and day 15 plays NewDaySfx.
                if (day % 28 == 0)
                {
                    sound = "NewMonthSfx";
                }
                else if (day % 7 == 0)
                {
                    sound = "NewWeekSfx";
                }
                else
                {
                    sound = "NewDaySfx";
                }

                AudioHandler.Instance.PlaySfx(sound);
            }
        }

        private void OnHeroWalk(ulong id, Vector2Int start, Vector2Int end)
        {
            if (id == _view.SelectedHero.Id)
            {
                var terrain = _view.TerrainView.GetTerrain(end);
                // The name is built from the destination tile's terrain. It falls back to the
                // default preset when no terrain-specific preset exists.
                string sound = $"HeroMove{terrain.name}Sfx";

                if (!AudioHandler.Instance.HasPreset(sound))
                {
                    sound = "HeroMoveDefaultSfx";
                }

                AudioHandler.Instance.PlaySfx(sound);
            }
        }

        private void OnHeroEndWalk(ulong id, Player player)
        {
            if (id == _view.SelectedHero.Id)
            {
                UpdateTerrainAmbience(_view.SelectedHero.Position);
            }
        }

        private void OnHeroInteract(ulong heroId, ulong id)
        {
            // Only HexObjectView entities have sounds. Their data is found through the view's Uid,
            // and a null sound is skipped.
            if (_view.Entities.TryGetValue(id, out var entityView) && entityView is HexObjectView)
            {
                var model = HexDatabase.Instance.GetObject(entityView.Uid);

                if (model.InteractionSfx != null)
                {
                    AudioHandler.Instance.PlaySfx(model.InteractionSfx);
                }
            }
        }

        private void OnEntitySetActive(ulong id, bool active)
        {
            // Only deactivation plays a sound; activation is ignored.
            if (!active && _view.Entities.TryGetValue(id, out var entityView) && entityView is HexObjectView)
            {
                var model = HexDatabase.Instance.GetObject(entityView.Uid);

                if (model.DisableSfx != null)
                {
                    AudioHandler.Instance.PlaySfx(model.DisableSfx);
                }
            }
        }

        private void OnUpdateSelectedHero(IHeroModelForView hero)
        {
            // A null hero (deselection) leaves the current ambience playing.
            if (hero != null)
            {
                UpdateTerrainAmbience(hero.Position);
            }
        }

        /// <summary>
        /// Collects the terrain of every in-bounds hex within radius 2 of the position (up to 19
        /// tiles) and picks the most frequent one.
        /// </summary>
        private void UpdateTerrainAmbience(Vector2Int position)
        {
            var terrains = new List<HexTerrain>();
            var cubePosition = HexHelper.OddToCube(position);
            int radius = 2;

            for (int x = -radius; x <= radius; x++)
            {
                for (int y = -radius; y <= radius; y++)
                {
                    for (int z = -radius; z <= radius; z++)
                    {
                        // Cube coordinates are valid only when x+y+z is zero. This cuts the 125
                        // triples down to 19 hexes.
                        if (x + y + z == 0)
                        {
                            var aroundPosition = HexHelper.CubeToOdd(cubePosition + new Vector3Int(x, y, z));

                            if (_view.Map.Model.IsInBounds(aroundPosition))
                            {
                                var terrain = _view.TerrainView.GetTerrain(aroundPosition);

                                if (terrain != null)
                                {
                                    terrains.Add(terrain);
                                }
                            }
                        }
                    }
                }
            }

            // The most frequent terrain is chosen. OrderByDescending is stable and GroupBy keeps
            // first-seen order, so a tie goes to the terrain met first in the scan.
            var bestTerrain = terrains.GroupBy(t => t).OrderByDescending(g => g.Count()).First().Key;
            string terainAmbience = $"{bestTerrain.name}Ambience";

            if (terainAmbience != _terrainAmbience)
            {
                // Any pending switch is killed, so only the latest ambience request starts.
                if (_switchAmbienceTween != null && _switchAmbienceTween.IsActive() && _switchAmbienceTween.IsPlaying())
                {
                    _switchAmbienceTween.Kill();
                }

                _terrainAmbience = terainAmbience;
                // SetUpdate(false) keeps the delay on scaled time, so it follows Time.timeScale.
                // The lambda captures the local string, not the field.
                _switchAmbienceTween = DOVirtual.DelayedCall(SWITCH_AMBIENCE_DELAY, () => AudioHandler.Instance.PlayAmbience(terainAmbience)).SetUpdate(false);
            }
        }
    }
}
