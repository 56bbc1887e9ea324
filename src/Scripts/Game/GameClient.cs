using System;
using System.IO;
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

        public static GameClient Instance => _instance;
        public Canvas Canvas => _canvas;

        private static string SavePath => Path.Combine(Application.persistentDataPath, SAVE_FILE);

        private void Awake()
        {
            _instance = this;
        }

        public bool IsInitialized()
        {
            return _savefile != null;
        }

        public bool IsOnStrategicMap()
        {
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
            _savefile = JsonUtility.FromJson<Savefile>(File.ReadAllText(SavePath));
            _map = ScriptableObject.CreateInstance<HexMap>();
            _map.Initialize(_savefile.StrategicMap.Map);
            _savefile.Initialize();
            _strategicMediator.SetViewActive(true);
            _strategicMediator.Initialize(_savefile, _map);
            _strategicMediator.ContinueGame();
        }
    }
}
