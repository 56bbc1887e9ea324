/*
 * Drives the local player's interaction with the strategic hex map each frame. It paints the
 * selected hero's reachable hexes, highlights interactable objects next to them, draws a cursor
 * sprite for the hovered hex, and turns clicks or Space into path previews and move requests sent
 * to StrategicGameMediator. Mediator events move and lock the camera at turn start and during hero
 * walks, and message and dialog events open windows only for the local player. While a nested
 * SelectionLogic is installed in _selectionLogic, it handles clicks in place of the default
 * handling, until its Disable clears that field.
 */
using DG.Tweening;
using SOLNEVO;
using SOLNEVO.Strategic;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;

namespace SOLNEVO.Strategic
{
	public class StrategicMapView : HexMapView, IEventReceiver
	{
		[Space] [SerializeField] private Canvas _canvas;
		[SerializeField] private Camera _camera;

		[Space] [Header("Player path")] 
		[SerializeField] private Sprite _greenDot;
		[SerializeField] private Sprite _greenCross;
		[SerializeField] private Sprite _greenAttack;
		[SerializeField] private Sprite _greenHorse;
		[SerializeField] private Sprite _greenHorseMove;
		[SerializeField] private Sprite _redDot;
		[SerializeField] private Sprite _redCross;
		[SerializeField] private Sprite _redAttack;
		[SerializeField] private Sprite _redHorse;
		[SerializeField] private Sprite _redHorseMove;

		/// <summary>
		/// The same key is passed to every _locker.Lock and Unlock call in this class.
		/// </summary>
		private static string LOCK = nameof(StrategicMapView) + "Lock";
		/// <summary>
		/// Set by the SelectionLogic constructor and cleared by Disable; while it is non-null,
		/// UpdateSelection skips its default click handling.
		/// </summary>
		private SelectionLogic _selectionLogic;
		private IHeroModelForView _selectedHero;

		void IEventReceiver.AddEvents()
		{
			AddPlayerEvents();
			AddInteractionEvents();
		}

		void IEventReceiver.RemoveEvents()
		{
			RemovePlayerEvents();
			RemoveInteractionEvents();
		}

		/// <summary>
		/// Selection runs first, so cursor and hex lookups use the camera position from before this
		/// frame's scroll.
		/// </summary>
		private void Update()
		{
			UpdateSelection();
			UpdateCamera();
		}

		private void AddInteractionEvents()
		{
			StrategicGameMediator.Instance.EventManager.Get<IStrategicEvents>().OnEndDay += OnEndDay;
			var interactionEvents = StrategicGameMediator.Instance.EventManager.Get<IInteractionEvents>();
			interactionEvents.OnMessage += OnMessage;
			interactionEvents.OnDialog += OnDialog;
		}

		private void RemoveInteractionEvents()
		{
			StrategicGameMediator.Instance.EventManager.Get<IStrategicEvents>().OnEndDay -= OnEndDay;
			var interactionEvents = StrategicGameMediator.Instance.EventManager.Get<IInteractionEvents>();
			interactionEvents.OnMessage -= OnMessage;
			interactionEvents.OnDialog -= OnDialog;
		}

		/// <summary>
		/// The window shows the value after the event's day. An event day of 1 shows 2, while 0
		/// becomes 1 and opens no window.
		/// </summary>
		private void OnEndDay(int day)
		{
			day++;
			if (day > 1)
			{
				DayEndWindow.Create(GameClient.Instance.Canvas.transform, day);
			}
		}

		/// <summary>
		/// Closing the window calls Skip on the message. No choices object is passed, unlike
		/// OnDialog.
		/// </summary>
		private void OnMessage(IDialogMessageForView messageForView, Player player)
		{
			if (player != StrategicGameMediator.Instance.SelfPlayer)
			{
				return;
			}

			DialogWindow.Create(GameClient.Instance.Canvas.transform, messageForView, null, (_) =>
			{
				messageForView.Skip();
			});
		}

		/// <summary>
		/// The index reported by the window goes back to the same dialog object through
		/// SelectChoice.
		/// </summary>
		private void OnDialog(IDialogChoicesForView dialogChoicesForView, Player player)
		{
			if (player != StrategicGameMediator.Instance.SelfPlayer)
			{
				return;
			}

			DialogWindow.Create(GameClient.Instance.Canvas.transform, dialogChoicesForView, dialogChoicesForView, (index) =>
			{
				dialogChoicesForView.SelectChoice(index);
			});
		}

		/// <summary>
		/// Holds the hexes the selected hero can reach, plus its own hex. Empty means not filled,
		/// and UpdateSelection uses that as its cue to refill.
		/// </summary>
		private List<Vector2Int> _reachableArea = new();
		/// <summary>
		/// Interactable objects within one hex of any reachable hex. While listed, their views are
		/// set to Reachable.
		/// </summary>
		private List<IObjectModelForView> _reachableObjects = new();
		/// <summary>
		/// The listed object under the cursor, whose view is set to Hovered. Its hex also counts as
		/// reachable for the cursor sprite.
		/// </summary>
		private IObjectModelForView _hoveredReachableObject;
		/// <summary>
		/// Set while a HexHeroView walk step is animating and reset to 0 in its completion
		/// callback.
		/// </summary>
		private ulong _walkingHeroId;

		public IHeroModelForView SelectedHero => _selectedHero;

		/// <summary>
		/// Raised on every SelectHero call, including with null.
		/// </summary>
		public event Action<IHeroModelForView> OnUpdateSelectedHero;

		private void AddPlayerEvents()
		{
			var strategicEvents = StrategicGameMediator.Instance.EventManager.Get<IStrategicEvents>();
			strategicEvents.OnStartGame += OnStartGame;
			strategicEvents.OnStartTurn += OnStartTurn;
			strategicEvents.OnHeroStartWalk += OnHeroStartWalk;
			strategicEvents.OnHeroWalk += OnHeroWalk;
			strategicEvents.OnHeroEndWalk += OnHeroEndWalk;
		}

		private void RemovePlayerEvents()
		{
			var strategicEvents = StrategicGameMediator.Instance.EventManager.Get<IStrategicEvents>();
			strategicEvents.OnStartGame -= OnStartGame;
			strategicEvents.OnStartTurn -= OnStartTurn;
			strategicEvents.OnHeroStartWalk -= OnHeroStartWalk;
			strategicEvents.OnHeroWalk -= OnHeroWalk;
			strategicEvents.OnHeroEndWalk -= OnHeroEndWalk;
			
			// Clearing also returns listed object views to None, so no highlight outlives the
			// subscription.
			ClearReachableArea();
		}
		
		/// <summary>
		/// Runs every frame. It draws the area, keeps it filled only while the local player holds
		/// the turn and input is unlocked, and handles the cursor and clicks only when the pointer
		/// is not over UI.
		/// </summary>
		private void UpdateSelection()
		{
			DrawReachableArea();

			var ableToControl = StrategicGameMediator.Instance.CurrentPlayer == StrategicGameMediator.Instance.SelfPlayer && !InputLock.IsLock;
			var clickable = ableToControl && !EventSystem.current.IsPointerOverGameObject();

			if (ableToControl)
			{
				// Refills lazily: the first controllable frame after a clear, such as after
				// another player's turn, recomputes the area.
				if (_reachableArea.Count == 0)
				{
					FillReachableArea();
				}
			}
			else
			{
				if (_reachableArea.Count > 0)
				{
					ClearReachableArea();
				}
			}

			if (clickable)
			{
				var cursorWorldPosition = GetCursorWorldPosition();
				(HexContent content, Vector2Int position) = GetContent(cursorWorldPosition);
				
				IHeroModelForView hero = StrategicGameMediator.Instance.TrySelectHero(position);
				// When the hex holds another hero, no cursor sprite is drawn, because a click
				// there switches selection.
				if (hero == null || hero == _selectedHero)
				{
					var reachable = false;
					// Object hexes are collected by adjacency and may lie outside the area, so the
					// hovered reachable object's hex is accepted separately.
					if (_reachableArea.Contains(position) || (content.Type == HexContent.ContentType.Interactable && _hoveredReachableObject != null && content.Id == _hoveredReachableObject.Id))
					{
						reachable = true;
					}

					var sprite = GetCursorSprite(content, reachable);
					if (sprite != null)
					{
						ImmediateSpriteRenderer.DrawSprite(cursorWorldPosition, sprite, SortingOrder.CURSOR);
					}
				}

				if (_selectionLogic != null)
				{
					_selectionLogic.Update();
					// Update may disable the logic and null this field. Returning then stops the
					// same click from also reaching the default handling below.
					if (_selectionLogic == null)
					{
						return;
					}
				}

				if (_selectionLogic == null)
				{
					if (_selectedHero != null)
					{
						if (ControlHandler.Instance.WasLeftClicked && ClickCooldown.TryClick())
						{
							if (hero != null && hero != _selectedHero)
							{
								SelectHero(hero);
							}
							else
							{
								// Obstacle and Hidden hexes ignore clicks.
								var canTapOnPath = content.Type != HexContent.ContentType.Obstacle && content.Type != HexContent.ContentType.Hidden;
								if (canTapOnPath)
								{
									bool isTargetClicked = position == _selectedHero.Position;
									if (!isTargetClicked)
									{
										// The constructor installs the preview as _selectionLogic,
										// so the next frames route input to it.
										new SelectPathLogic(this, position);
									}
									else if (content.Type == HexContent.ContentType.Interactable)
									{
										StrategicGameMediator.Instance.MoveHero(_selectedHero.Id, position);
									}
								}
							}
						}
						// Space gives the same own-hex action as clicking the hero.
						if (Input.GetKeyDown(KeyCode.Space))
						{
							content = StrategicGameMediator.Instance.GetContent(_selectedHero.Position);
							if (content.Type == HexContent.ContentType.Interactable)
							{
								StrategicGameMediator.Instance.MoveHero(_selectedHero.Id, _selectedHero.Position);
							}
						}
					}
				}
			}
			else if (Input.anyKeyDown && ClickCooldown.TryClick(2))
			{ 
				if (_selectedHero != null && _selectedHero.Id == _walkingHeroId)
				{
					_selectedHero.StopRequested = true;
				}
			}
		}

		/// <summary>
		/// WASD, the arrow keys, or a pointer within 3 pixels of a screen edge scroll the camera,
		/// with right and up winning over left and down. Normalizing keeps diagonal speed equal:
		/// (1,1) becomes about (0.707,0.707), so the camera moves MapScrollingSpeed units per
		/// second either way.
		/// </summary>
		private void UpdateCamera()
		{
			if (InputLock.IsLock)
			{
				return;
			}

			Vector2 direction = Vector2.zero;
			float borderSize = 3;
			Vector3 mp = Input.mousePosition;
			if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow) || (mp.x >= Screen.width - borderSize))
			{
				direction.x = 1f;
			}
			else if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow) || (mp.x <= borderSize))
			{
				direction.x = -1f;
			}

			if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow) || (mp.y >= Screen.height - borderSize))
			{
				direction.y = 1f;
			}
			else if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow) || (mp.y <= borderSize))
			{
				direction.y = -1f;
			}

			if (direction.sqrMagnitude > 0)
			{
				var position = _camera.transform.position;
				if (direction.sqrMagnitude > 0)
				{
					position += (Vector3)direction.normalized * Time.deltaTime * Preferences.MapScrollingSpeed;
				}
				// Clamping keeps the camera centre inside the map's world bounds.
				var bounds = HexHelper.GetMapWorldBounds(_map.Model.Width, _map.Model.Height);
				position.x = Mathf.Clamp(position.x, bounds.xMin, bounds.xMax);
				position.y = Mathf.Clamp(position.y, bounds.yMin, bounds.yMax);
				_camera.transform.position = position;
			}
		}

		private Vector3 GetCursorWorldPosition()
		{
			var mousePosition = _camera.ScreenToWorldPoint(Input.mousePosition);
			// Zeroing z puts the point on the map plane, since ScreenToWorldPoint keeps the
			// camera's depth.
			mousePosition.z = 0;
			return mousePosition;
		}

		private (HexContent content, Vector2Int position) GetContent(Vector3 cursorWorldPosition)
		{
	        var position = HexHelper.GetHexPosition(cursorWorldPosition);
	        return (StrategicGameMediator.Instance.GetContent(position), position);
		}
		
		/// <summary>
		/// Constructing an instance installs it as the view's active logic, and Disable removes it.
		/// OnStartTurn calls Refresh while it is installed.
		/// </summary>
		private abstract class SelectionLogic
		{
			protected StrategicMapView _view;

			public SelectionLogic(StrategicMapView view)
			{
				_view = view;
				_view._selectionLogic = this;
			}

			public abstract void Refresh();
			public abstract void Update();
			public virtual void Disable()
			{
				_view._selectionLogic = null;
			}
		}

		private class SelectPathLogic : SelectionLogic
		{
			/// <summary>
			/// Path entries pair a hex with a number that is compared to the second value. Entries
			/// at or below it are drawn green, and those above it red.
			/// </summary>
			private (IReadOnlyList<(Vector2Int,int)>, int) _data;
			private Vector2Int _target;
			private List<SpriteRenderer> _pathRenderers = new();

			public SelectPathLogic(StrategicMapView view, Vector2Int target) : base(view)
			{
				_target = target;
				Refresh();
			}

			public override void Refresh()
			{
				// The path is fetched anew on each refresh, so turn start recolours it. A null
				// path uninstalls the logic without drawing anything.
				_data = StrategicGameMediator.Instance.GetHeroPath(_view._selectedHero.Id, _target);
				if (_data.Item1 == null)
				{
					Disable();
					return;
				}

				ClearPath();

				var path = _data.Item1;
				// Index 0 gets no marker, the last entry gets a cross, and the others get dots.
				// With 4 entries, dots go at 1 and 2 and a cross at 3.
				for (var i = 1; i < path.Count; i++)
				{
					var hexSprite = SpriteRendererPool.Get();
					hexSprite.transform.position = HexHelper.GetTilePosition(path[i].Item1);
					// With a second value of 5, an entry of 5 is green and 6 is red.
					hexSprite.sprite = i < path.Count - 1 ?
						(path[i].Item2 <= _data.Item2 ? _view._greenDot : _view._redDot) :
						(path[i].Item2 <= _data.Item2 ? _view._greenCross : _view._redCross);
					hexSprite.sortingOrder = SortingOrder.PATH;
					_pathRenderers.Add(hexSprite);
				}
			}

			/// <summary>
			/// A left click on the target commits the move, and a left click elsewhere only
			/// cancels. Space commits whatever the cursor is over, and a right click cancels.
			/// </summary>
			public override void Update()
			{
				(HexContent content, Vector2Int position) = _view.GetContent(_view.GetCursorWorldPosition());
				if (ControlHandler.Instance.WasLeftClicked && ClickCooldown.TryClick())
				{
					if (_target == position)
					{
						StrategicGameMediator.Instance.MoveHero(_view._selectedHero.Id, _target);
					}
					Disable();
				}
				if (Input.GetKeyDown(KeyCode.Space))
				{
					StrategicGameMediator.Instance.MoveHero(_view._selectedHero.Id, _target);
					Disable();
				}
				if (ControlHandler.Instance.WasRightClicked)
				{
					Disable();
				}
			}

			/// <summary>
			/// Uninstalls first, then returns the drawn markers to the pool.
			/// </summary>
			public override void Disable()
			{
				base.Disable();
				ClearPath();
			}

			private void ClearPath()
			{
				_pathRenderers.ForEach(s => SpriteRendererPool.Release(s));
				_pathRenderers.Clear();
			}
		}

		/// <summary>
		/// Own heroes, obstacles and any unlisted type return null, so no cursor is drawn over
		/// them.
		/// </summary>
		private Sprite GetCursorSprite(HexContent content, bool reachable)
		{
			switch (content.Type)
			{
				case HexContent.ContentType.Empty:
					return reachable ? _greenHorseMove : _redHorseMove;

				case HexContent.ContentType.Creature:
					return reachable ? _greenAttack : _redAttack;

				case HexContent.ContentType.Hero:
					if (content.Player != StrategicGameMediator.Instance.SelfPlayer)
					{
						return reachable ? _greenAttack : _redAttack;
					}
					break;

				case HexContent.ContentType.Obstacle:
					break;

				case HexContent.ContentType.Interactable:
					return reachable ? _greenHorse : _redHorse;
			}

			return null;
		}

		private void OnStartGame()
		{
			SelectHero(StrategicGameMediator.Instance.GetAnyHero());
			if (_selectedHero != null)
			{
				var targetCameraPosition = HexHelper.GetTilePosition(_selectedHero.Position);
				// Only x and y follow the hero; z keeps the camera's depth.
				var cameraPosition = new Vector3(targetCameraPosition.x, targetCameraPosition.y, _camera.transform.position.z);
				_camera.transform.position = cameraPosition;
			}
		}

		/// <summary>
		/// Reselects when the current hero is missing or disabled, then refreshes any open path
		/// preview. For the local player, the camera tweens to the hero at scrolling speed, taking
		/// distance divided by MapScrollingSpeed: 10 units at speed 5 take 2 seconds. The lock is
		/// held until the tween completes.
		/// </summary>
		private void OnStartTurn(Player player)
		{
			if (_selectedHero == null || !_selectedHero.Enabled)
			{
				SelectHero(StrategicGameMediator.Instance.GetAnyHero());
			}

			if (_selectionLogic != null)
			{
				_selectionLogic.Refresh();
			}

			if (player == StrategicGameMediator.Instance.SelfPlayer)
			{
				if (_selectedHero != null)
				{
					var targetCameraPosition = HexHelper.GetTilePosition(_selectedHero.Position);
					var cameraPosition = new Vector3(targetCameraPosition.x, targetCameraPosition.y, _camera.transform.position.z);
					
					_locker.Lock(LOCK);
					var duration = (cameraPosition - _camera.transform.position).magnitude / Preferences.MapScrollingSpeed;
					_camera.transform.DOMove(cameraPosition, duration).OnComplete(() => {
						_locker.Unlock(LOCK);
					});
				}
			}
		}
		
		/// <summary>
		/// For the local player, tweens to the hero under the lock, then attaches a
		/// PositionConstraint so the camera follows the hero on X and Y.
		/// </summary>
		private void OnHeroStartWalk(ulong id, Player player)
		{
			if (player == StrategicGameMediator.Instance.SelfPlayer)
			{
				var heroView = _entities[id] as HexHeroView;

				_locker.Lock(LOCK);
				var cameraPosition = new Vector3(heroView.Position.x, heroView.Position.y, _camera.transform.position.z);
				var duration = (cameraPosition - _camera.transform.position).magnitude / Preferences.MapScrollingSpeed;
				_camera.transform.DOMove(cameraPosition, duration).OnComplete(() => {
					if (!_camera.gameObject.TryGetComponent<UnityEngine.Animations.PositionConstraint>(out var positionConstraint))
					{
						positionConstraint = _camera.gameObject.AddComponent<UnityEngine.Animations.PositionConstraint>();
					}
					else
					{
						// Sources are removed from the last index down, so the remaining indices
						// stay valid, and an existing constraint follows only this hero.
						for (var i = positionConstraint.sourceCount - 1; i >= 0; i--)
						{
							positionConstraint.RemoveSource(i);
						}
					}
					positionConstraint.AddSource(new UnityEngine.Animations.ConstraintSource { sourceTransform = heroView.transform, weight = 1 });
					positionConstraint.translationAxis = UnityEngine.Animations.Axis.X | UnityEngine.Animations.Axis.Y;
					positionConstraint.constraintActive = true;
					_locker.Unlock(LOCK);
				});
			}
		}

		/// <summary>
		/// Each walk step holds the lock until its animation completes. _walkingHeroId lets a key
		/// press during the step request a stop.
		/// </summary>
		private void OnHeroWalk(ulong id, Vector2Int from, Vector2Int to)
		{
			if (_entities.TryGetValue(id, out var entity))
			{
				if (entity is HexHeroView heroView)
				{
					_walkingHeroId = id;
					_locker.Lock(LOCK);
					heroView.Walk(from, to, () =>
					{
						_locker.Unlock(LOCK);
						_walkingHeroId = 0;
					});
				}
			}
		}

	    /// <summary>
	    /// Removes the follow constraint and snaps the camera to the hero's final view position.
	    /// </summary>
	    private void OnHeroEndWalk(ulong id, Player player)
	    {
			if (player == StrategicGameMediator.Instance.SelfPlayer)
			{
				UnityEngine.Object.Destroy(_camera.gameObject.GetComponent<UnityEngine.Animations.PositionConstraint>());
				var heroView = _entities[id] as HexHeroView;
				_camera.transform.position = new Vector3(heroView.Position.x, heroView.Position.y, _camera.transform.position.z);
			}
		}

	    private void SelectHero(IHeroModelForView hero)
	    {
			_selectedHero = hero;

			OnUpdateSelectedHero?.Invoke(hero);

			// The refill waits one 60 fps frame. SetUpdate(false) keeps the delay on DOTween's
			// regular, timescale-dependent update.
			DOVirtual.DelayedCall(1f / 60f, () => {
				FillReachableArea();
			}).SetUpdate(false);
		}

		/// <summary>
		/// Every listed object and the hovered one go back to None before the lists are emptied.
		/// </summary>
		private void ClearReachableArea()
		{
			_reachableArea.Clear();

			foreach (var reachableObject in _reachableObjects)
			{
				if (_entities.TryGetValue(reachableObject.Id, out var entity))
				{
					if (entity is HexObjectView objectView)
					{
						objectView.SetSelectionState(ObjectSelectionState.None);
					}
				}
			}

			if (_hoveredReachableObject != null && _entities.TryGetValue(_hoveredReachableObject.Id, out var hoveredEntity))
			{
				if (hoveredEntity is HexObjectView hoveredObjectView)
				{
					hoveredObjectView.SetSelectionState(ObjectSelectionState.None);
					_hoveredReachableObject = null;
				}
			}

			_reachableObjects.Clear();
		}

		/// <summary>
		/// With no steps left, the area stays empty, so UpdateSelection calls this again on each
		/// controllable frame.
		/// </summary>
		private void FillReachableArea()
		{
			if (_selectedHero != null)
			{
				ClearReachableArea();
				
				if (_selectedHero.StepsLeft > 0)
				{
					StrategicGameMediator.Instance.GetReachableByHeroArea(_selectedHero.Id, _reachableArea);
					_reachableArea.Add(_selectedHero.Position);
					foreach (var objectModel in _map.Model.GetEnumerable<HexObjectModel>())
					{
						if (objectModel.IsInteractable)
						{
							foreach (var position in _reachableArea)
							{
								// Positions go through OddToAxial before AxialDistance. A distance
								// of at most 1 means the object is on a reachable hex or next to
								// one.
								var heroPosition = HexHelper.OddToAxial(position);
								var objectPosition = HexHelper.OddToAxial(objectModel.Position);
								if (HexHelper.AxialDistance(heroPosition, objectPosition) <= 1)
								{
									_reachableObjects.Add(objectModel);
									if (_entities.TryGetValue(objectModel.Id, out var entity))
									{
										if (entity is HexObjectView objectView)
										{
											objectView.SetSelectionState(ObjectSelectionState.Reachable);
										}
									}
									// Stops at the first match, so each object is listed once.
									break;
								}
							}
						}
					}
				}
			}
		}

		private void DrawReachableArea()
		{
			var sprite = HexDatabase.Instance.Mask.GetSelectionSprite();
			foreach (var position in _reachableArea)
			{
				// The area is drawn immediately every frame at sorting order 3, tinted per
				// terrain.
				ImmediateSpriteRenderer.DrawSprite(HexHelper.GetTilePosition(position), sprite, 3, _terrain.GetTerrain(position).SelectionTint);
			}

			var (_, cursorPosition) = GetContent(GetCursorWorldPosition());
			IObjectModelForView objectForView = null;
			foreach (var reachableObject in _reachableObjects)
			{
				if (reachableObject.Position == cursorPosition)
				{
					objectForView = reachableObject;
					break;
				}
			}
			// Hover views change only when the hovered object changes: the previous one goes back
			// to Reachable and the new one becomes Hovered.
			if (objectForView != _hoveredReachableObject)
			{
				if (_hoveredReachableObject != null && _entities.TryGetValue(_hoveredReachableObject.Id, out var previousHoveredEntity))
				{
					if (previousHoveredEntity is HexObjectView objectView)
					{
						objectView.SetSelectionState(ObjectSelectionState.Reachable);
					}
				}

				_hoveredReachableObject = objectForView;

				if (objectForView != null && _entities.TryGetValue(objectForView.Id, out var hoveredEntity))
				{
					if (hoveredEntity is HexObjectView objectView)
					{
						objectView.SetSelectionState(ObjectSelectionState.Hovered);
					}
				}
			}
		}
	}
}
