/*
 * Keeps the game's save data and switches play between the strategic map and tactical battles. A
 * new game copies a map asset into a fresh Savefile, while Load rebuilds both from the JSON save
 * in the persistent data folder; either way the strategic mediator receives the Savefile and map.
 * When the strategic events start a battle, a copy of its map goes to the tactical mediator, with
 * an AI playing Player.Blue. The caller's callback is kept until the tactical events end the
 * battle, and the surviving squads are then rebuilt and returned through it behind a fade.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SOLNEVO.Strategic;
using SOLNEVO.Tactical;
using UnityEngine;

namespace SOLNEVO
{
    public class GameClient : MonoBehaviour
    {
        private const string SAVE_FILE = "save.json";
        private static GameClient _instance;

        [SerializeField] private Canvas _canvas;
        [SerializeField] private StrategicGameMediator _strategicMediator;
        [SerializeField] private TacticalGameMediator _tacticalMediator;

        private Savefile _savefile;
        private HexMap _map;
        private TacticalAIWrapper _ai;
        private Action<BattleData> _battleCallback;

        public static GameClient Instance => _instance;
        public Canvas Canvas => _canvas;

        private static string SavePath => Path.Combine(Application.persistentDataPath, SAVE_FILE);

        private void Awake()
        {
            _instance = this;
        }

        private void Start()
        {
            StrategicGameMediator.Instance.EventManager.Get<IStrategicEvents>().OnStartBattle += OnStartBattle;
            _tacticalMediator.EventManager.Get<ITacticalEvents>().OnEndBattle += OnEndBattle;
        }

        public bool IsInitialized()
        {
            return _savefile != null;
        }

        public bool IsOnStrategicMap()
        {
            // This is true before any game exists as well as on the strategic map.
            return _savefile == null || _savefile.IsStrategicMap;
        }

        public HexMap GetHexMap()
        {
            return _map;
        }

        public bool IsSaveExist()
        {
            return File.Exists(SavePath);
        }

        public void InitializeWithMap(HexMap map)
        {
            // Instantiate copies the map asset, so play changes the copy and not the asset.
            _map = Instantiate(map);
            _savefile = new Savefile(_map);
            _strategicMediator.SetViewActive(true);
            _strategicMediator.Initialize(_savefile, _map);
            _strategicMediator.StartGame();
        }

        public void Save()
        {
            File.WriteAllText(SavePath, JsonUtility.ToJson(_savefile));
        }

        public void Load()
        {
            // File.ReadAllText throws when there is no save, which IsSaveExist can check
            // beforehand.
            _savefile = JsonUtility.FromJson<Savefile>(File.ReadAllText(SavePath));
            _map = ScriptableObject.CreateInstance<HexMap>();
            _map.Initialize(_savefile.StrategicMap.Map);
            _savefile.Initialize();
            // Off first: a load during a game must not subscribe the views twice.
            _strategicMediator.SetViewActive(false);
            _strategicMediator.SetViewActive(true);
            _strategicMediator.Initialize(_savefile, _map);
            _strategicMediator.ContinueGame();
        }

        private void OnStartBattle(HexMap map, ulong heroId, ulong enemyId, HexCreatureSquadModel[] enemySquads, bool canRetry, Player beginer, Action<BattleData> callback)
        {
            var hero = (HexHeroModel)_savefile.StrategicMap.Map.GetEntity(heroId);
            var battleMap = Instantiate(map);
            // OnEndBattle calls this from the lambda it hands to FadeOut; a second battle started
            // before then would replace it.
            _battleCallback = callback;
            _savefile.StartBattle(battleMap);
            _strategicMediator.SetViewActive(false);
            _tacticalMediator.SetViewActive(true);
            _tacticalMediator.Initialize(_savefile, battleMap);
            _ai = _tacticalMediator.gameObject.AddComponent<TacticalAIWrapper>();
            _ai.Initialize(_savefile.TacticalMap, Player.Blue);
            _tacticalMediator.StartGame(_savefile.GetHeroData(hero).Squads.ToArray(), enemySquads, beginer);
        }

        private void OnEndBattle(Player winner)
        {
            var map = _savefile.TacticalMap.Map;
            // Each of the self player's top-level squads (ParentSquadId 0) is merged with the
            // squads SquadHelper.GetAllSquads puts in group for its Id. The result is one new
            // squad that keeps the parent's Uid and only the units with Health above 0.
            var survivors = map.GetEnumerable<HexCreatureSquadModel>().Where(s => s.Player == _tacticalMediator.SelfPlayer && s.ParentSquadId == 0).Select(parent =>
            {
                var group = new List<HexCreatureSquadModel>();
                SquadHelper.GetAllSquads(parent.Id, map, group);
                // The last argument is the parent's MaxHealth divided by its unit count, e.g. 120
                // over 4 units gives 30.
                var squad = new HexCreatureSquadModel(parent.Uid, 0, Vector2Int.zero, parent.Player, 0, parent.MaxHealth / parent.Units.Count);
                squad.Units.AddRange(group.SelectMany(s => s.Units).Where(u => u.Health > 0));
                return squad;
            }).ToList();
            Destroy(_ai);
            FadeView.Instance.FadeOut(0.5f, 1f, true, () =>
            {
                _savefile.EndBattle();
                _tacticalMediator.SetViewActive(false);
                _strategicMediator.SetViewActive(true);
                _battleCallback(new BattleData(winner, survivors));
                FadeView.Instance.FadeIn(0.5f);
            });
        }
    }
}
