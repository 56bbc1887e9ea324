/*
 * Drives the main and pause menu. A single ToggleMenu call flips isMenuOpen and does one of two
 * things: it shows the background canvas, picks buttons from GameClient's state and starts menu
 * ambience, or it hides the canvas and pops that ambience. Awake restores the stored master volume
 * through the slider listener, then closes the menu. Start wires every button handler and, if no
 * game is initialized yet, validates HexDatabase and reopens the menu. Escape toggles the menu at
 * any time, and each action handler disables its own button before it acts.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SOLNEVO
{
	public class MainMenuController : MonoBehaviour
	{
		[SerializeField] Canvas _backgroundCanvas = null;
		[SerializeField] Button _playButton = null;
		[SerializeField] Button _resumeButton = null;
		[SerializeField] Button _battleButton = null;
		[SerializeField] Button _saveButton = null;
		[SerializeField] Button _loadButton = null;
		[SerializeField] Button _quitButton = null;
		/// <summary>
		/// Passed to GameClient.InitializeWithMap by the Play handler; the Battle handler passes
		/// _battleMap instead.
		/// </summary>
		[SerializeField] HexMap _storyMap = null;
		[SerializeField] HexMap _battleMap = null;
		[SerializeField] Slider _volumeSlider = null;
		[SerializeField] Button _demoPitchButton = null;
		[SerializeField] Button _demoEmailButton = null;

		/// <summary>
		/// Starts true, so the ToggleMenu call in Awake flips it to closed.
		/// </summary>
		bool isMenuOpen = true;

		void Awake()
		{
			// Falls back to 0.7 when nothing has been stored under this key yet.
			float savedVolume = PlayerPrefs.GetFloat("MasterVolume", 0.7f);

			// Subscribe to changes
			_volumeSlider.onValueChanged.AddListener(OnVolumeSliderChanged);

			// Apply saved value (will trigger OnVolumeSliderChanged)
			_volumeSlider.value = savedVolume;

			ToggleMenu();
		}

		void Start()
		{
			_playButton.onClick.AddListener(OnMouseDownPlayButton);
			_resumeButton.onClick.AddListener(OnMouseDownResumeButton);
			_battleButton.onClick.AddListener(OnMouseDownBattleButton);
			_saveButton.onClick.AddListener(OnMouseDownSaveButton);
			_loadButton.onClick.AddListener(OnMouseDownLoadButton);
			_quitButton.onClick.AddListener(OnMouseDownQuitButton);
			_demoPitchButton.onClick.AddListener(OnMouseDownDemoPitchButton);
			_demoEmailButton.onClick.AddListener(OnMouseDownDemoEmailButton);

			if (!IsGameInitialized())
			{
				HexDatabase.Instance.TryValidate();
				ToggleMenu();
			}
		}

		void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape))
				ToggleMenu();
		}

		bool IsGameInitialized()
		{
			return GameClient.Instance != null && GameClient.Instance.IsInitialized();
		}

		bool IsSavingAvailable()
		{
			return IsGameInitialized() && GameClient.Instance.IsOnStrategicMap();
		}

		/// <summary>
		/// Unlike IsSavingAvailable, this does not require an initialized game, so Load can show on
		/// the first menu when a save exists.
		/// </summary>
		bool IsLoadingAvailable()
		{
			return GameClient.Instance.IsSaveExist() && GameClient.Instance.IsOnStrategicMap();
		}

		void ToggleMenu()
		{
			isMenuOpen = !isMenuOpen;

			if (isMenuOpen)
			{
				_backgroundCanvas.gameObject.SetActive(true);
				AudioHandler.Instance.PlayAmbience("MenuAmbience", 10);
				// Play and Resume are mutually exclusive: Play shows only before a game is
				// initialized, Resume only after.
				_playButton.gameObject.SetActive(!IsGameInitialized());
				_resumeButton.gameObject.SetActive(IsGameInitialized());
				_saveButton.gameObject.SetActive(IsSavingAvailable());
				_loadButton.gameObject.SetActive(IsLoadingAvailable());
				// Battle is hidden each time the menu opens.
				_battleButton.gameObject.SetActive(false);
				// Handlers set these to false on click; re-enabling them here lets the buttons
				// respond again after the menu is reopened.
				_resumeButton.interactable = true;
				_saveButton.interactable = true;
				_loadButton.interactable = true;
				// The two demo link buttons appear once a game is running or a save can be loaded.
				if (IsGameInitialized() || IsLoadingAvailable())
				{
					_demoPitchButton.gameObject.SetActive(true);
					_demoEmailButton.gameObject.SetActive(true);
				}
				else
				{
					_demoPitchButton.gameObject.SetActive(false);
					_demoEmailButton.gameObject.SetActive(false);
				}
			}
			else
			{
				_backgroundCanvas.gameObject.SetActive(false);
				// The closing branch is the one Awake reaches, and it checks AudioHandler for null
				// before popping ambience.
				if (AudioHandler.Instance != null)
				{
					AudioHandler.Instance.PopAmbience(10);
				}
			}
		}

		void OnMouseDownPlayButton()
		{
			_playButton.interactable = false;
			GameClient.Instance.InitializeWithMap(_storyMap);
			ToggleMenu();
		}

		void OnMouseDownResumeButton()
		{
			_resumeButton.interactable = false;
			ToggleMenu();
		}

		void OnMouseDownBattleButton()
		{
			_battleButton.interactable = false;
			GameClient.Instance.InitializeWithMap(_battleMap);
			ToggleMenu();
		}

		void OnMouseDownSaveButton()
		{
			_saveButton.interactable = false;
			// If saving is no longer available, the button stays disabled and the menu stays open.
			if (IsSavingAvailable())
			{
				GameClient.Instance.Save();
				ToggleMenu();
			}
		}

		void OnMouseDownLoadButton()
		{
			_loadButton.interactable = false;

			if (IsLoadingAvailable())
			{
				GameClient.Instance.Load();
				ToggleMenu();
			}
		}

		void OnMouseDownQuitButton()
		{
			_quitButton.interactable = false;
			Application.Quit();
		}

		void OnMouseDownDemoPitchButton()
		{
			Application.OpenURL("https://drive.google.com/drive/u/0/folders/DEMO_FOLDER_ID");
		}

		void OnMouseDownDemoEmailButton()
		{
			Application.OpenURL("mailto:contact@studio.example");
		}

		/// <summary>
		/// Without an AudioHandler, the value is neither stored in PlayerPrefs nor applied to the
		/// mixer.
		/// </summary>
		void OnVolumeSliderChanged(float value)
		{
			// Fail gracefully: PlayerPrefs + mixer
			if (AudioHandler.Instance == null) return;

			PlayerPrefs.SetFloat("MasterVolume", value);
			AudioHandler.Instance.SetMasterVolume(value);
		}
	}
}
