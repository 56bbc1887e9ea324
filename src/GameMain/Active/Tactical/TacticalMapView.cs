/*
 * Renders the tactical hex battle for the local player and turns mouse and keyboard input into
 * squad orders. Tactical events subscribed in AddEvents drive squad views and banners: moves,
 * regroups, melee and ranged attacks, hits, surrenders and fog updates. Each frame Update runs
 * UpdateSelection, then UpdateCamera. UpdateSelection forwards input to the current SelectionLogic
 * state, which can switch to another state or end itself through Disable and then send a move or
 * attack order to TacticalGameMediator. Animations hold _locker under the LOCK key until their
 * completion callbacks release it, and _baners maps a squad group's id to its banner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace SOLNEVO.Tactical
{
	public class TacticalMapView : HexMapView, IEventReceiver
	{
		/// <summary>
		/// Key shared by _locker and InputLock; every Lock taken with it here is released in a
		/// completion callback.
		/// </summary>
		private static string LOCK = "TacticalMapViewLock";
		
		/// <summary>
		/// Canvas that hosts the turn and battle-result message windows.
		/// </summary>
		[Space]
		[SerializeField] private Canvas _canvas;
		
		/// <summary>
		/// Last message window shown, kept so that the next turn or battle message can Skip it
		/// before creating its own.
		/// </summary>
		private IBattleMessageWindow _messageWindow;

		/// <summary>
		/// One banner per squad group, keyed by the id of the group's first squad as passed to
		/// OnCreatureSquadsCreate; child squads reach it through their ParentSquadId.
		/// </summary>
		private Dictionary<ulong, HexBanerView> _baners = new Dictionary<ulong, HexBanerView>();
		
		#region Sprites
		
		/// <summary>
		/// Used for zoom, panning, cursor-to-world projection and the on-screen checks for banners.
		/// </summary>
		[SerializeField] private Camera _camera;
		
		[Space]
		[SerializeField] private Sprite _greenDot;
		[SerializeField] private Sprite _greenCross;
		[SerializeField] private Sprite _greenAttack;
		[SerializeField] private Sprite _greenShoot;
		[SerializeField] private Sprite _greenHalfShoot;
		[SerializeField] private Sprite _greenHorse;
		
		[Space]
		[SerializeField] private Sprite _redDot;
		[SerializeField] private Sprite _redCross;
		[SerializeField] private Sprite _redAttack;
		[SerializeField] private Sprite _redShoot;
		[SerializeField] private Sprite _redHorse;
		
		[Space]
		[SerializeField] private Sprite[] _attackDirections;
		
		#endregion
		
		/// <summary>
		/// Active selection state, or null when nothing is selected. States replace it through
		/// Switch or clear it through Disable while their own Update is running, so callers must
		/// re-check it after Update.
		/// </summary>
		private SelectionLogic _selectionLogic;

		#region IEventReceiver implementation
		
		/// <summary>
		/// Each subscription added here is removed by the matching Remove method in RemoveEvents,
		/// which keeps both lists symmetric.
		/// </summary>
		void IEventReceiver.AddEvents()
		{
			AddCreatureSquadsEvents();
			AddPlayerEvents();
			AddInteractionEvents();
		}
		
		void IEventReceiver.RemoveEvents()
		{
			RemoveCreatureSquadsEvents();
			RemovePlayerEvents();
			RemoveInteractionEvents();
		}
		
		#endregion
		
		/// <summary>
		/// Destroys banners left from an earlier battle and records the camera size that all zoom
		/// levels are based on.
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable();
			EnableCreatureSquads();
			EnablePlayerControls();
		}

		/// <summary>
		/// Selection runs before camera movement, so the cursor tile used for selection comes from
		/// the camera position of the end of the previous frame.
		/// </summary>
		private void Update()
		{
			UpdateSelection();
			UpdateCamera();
		}

		#region Creature Squads

		/// <summary>
		/// Squad and fog handlers; RemoveCreatureSquadsEvents must list exactly the same handlers.
		/// </summary>
		private void AddCreatureSquadsEvents()
		{
			ITacticalEvents events = TacticalGameMediator.Instance.EventManager.Get<ITacticalEvents>();
			events.OnCreatureSquadsCreate += OnCreatureSquadsCreate;
			events.OnCreatureSquadsMove += OnCreatureSquadsMove;
			events.OnCreatureSquadsRegroup += OnCreatureSquadsRegroup;
			events.OnCreatureSquadsStartAttack += OnCreatureSquadsStartAttack;
			events.OnCreatureSquadsAttackMelee += OnCreatureSquadsAttackMelee;
			events.OnCreatureSquadsAttackRanged += OnCreatureSquadsAttackRanged;
			events.OnCreatureSquadsSurrender += OnCreatureSquadsSurrender;
			events.OnCreatureSquadsHit += OnCreatureSquadsHit;
			events.OnCreatureSquadUpdate += OnCreatureSquadUpdate;
			events.OnUpdateFogOfWar += OnUpdateFogOfWar;
		}

		private void RemoveCreatureSquadsEvents()
		{
			ITacticalEvents events = TacticalGameMediator.Instance.EventManager.Get<ITacticalEvents>();
			events.OnCreatureSquadsCreate -= OnCreatureSquadsCreate;
			events.OnCreatureSquadsMove -= OnCreatureSquadsMove;
			events.OnCreatureSquadsRegroup -= OnCreatureSquadsRegroup;
			events.OnCreatureSquadsStartAttack -= OnCreatureSquadsStartAttack;
			events.OnCreatureSquadsAttackMelee -= OnCreatureSquadsAttackMelee;
			events.OnCreatureSquadsAttackRanged -= OnCreatureSquadsAttackRanged;
			events.OnCreatureSquadsSurrender -= OnCreatureSquadsSurrender;
			events.OnCreatureSquadsHit -= OnCreatureSquadsHit;
			events.OnCreatureSquadUpdate -= OnCreatureSquadUpdate;
			events.OnUpdateFogOfWar -= OnUpdateFogOfWar;
		}

		/// <summary>
		/// Only banner objects are destroyed and forgotten here; entity views in _entities are left
		/// alone.
		/// </summary>
		private void EnableCreatureSquads()
		{
			foreach (var kvp in _baners)
			{
				Destroy(kvp.Value.gameObject);
			}
			_baners.Clear();
		}

		/// <summary>
		/// Creates one banner for a whole group. The first squad supplies the key, the owner and
		/// the creature type, and a repeat of that key is logged and ignored. Every squad in the
		/// list must already have a HexCreatureSquadView in _entities, because they are read by
		/// indexer, not TryGetValue. A null prefab means the group gets no banner, and later banner
		/// lookups for it simply miss.
		/// </summary>
		private void OnCreatureSquadsCreate(List<ICreatureSquadModelForView> squads)
		{
			if (_baners.ContainsKey(squads[0].Id))
			{
				Debug.LogError("Trying to duplicate a baner.");
				return;
			}
			
			HexCreatureSquadView view = _entities[squads[0].Id] as HexCreatureSquadView;
			HexCreature creature = HexDatabase.Instance.GetCreature(view.Uid);
			HexBanerView bannerPrefab = view.Player == TacticalGameMediator.Instance.SelfPlayer ? creature.SelfTacticalBanerPrefab : creature.EnemyTacticalBanerPrefab;
			if (bannerPrefab != null)
			{
				HexBanerView bannerView = Instantiate(bannerPrefab, transform, false);
				bannerView.Initialize(squads.Select(s => _entities[s.Id] as HexCreatureSquadView));
				_baners.Add(squads[0].Id, bannerView);
			}
		}

		/// <summary>
		/// Each moving view takes the lock and releases it from its move-completion callback. A
		/// banner is activated only when the destination tile is visible; this handler never hides
		/// a banner.
		/// </summary>
		private void OnCreatureSquadsMove(List<(ICreatureSquadModelForView squad, Vector2Int oldPosition, Vector2Int position)> data)
		{
			foreach (var (squad, oldPosition, position) in data)
			{
				if (_entities.TryGetValue(squad.Id, out HexEntityView view) && view is HexCreatureSquadView creatureSquadView)
				{
					_locker.Lock(LOCK);
					creatureSquadView.Move(oldPosition, position, () => _locker.Unlock(LOCK));
				}
				if (_baners.TryGetValue(squad.Id, out HexBanerView banerView) && TacticalGameMediator.Instance.IsVisible(position))
				{
					banerView.Activate();
				}
			}
		}

		/// <summary>
		/// Each tuple is (source squad id, destination squad id, source unit index, destination
		/// unit index); an entry is skipped when either id has no squad view.
		/// </summary>
		private void OnCreatureSquadsRegroup(List<(ulong, ulong, int, int)> data)
		{
			foreach (var (src, dst, srcIndex, dstIndex) in data)
			{
				if (_entities.TryGetValue(src, out HexEntityView srcView) && srcView is HexCreatureSquadView srcCreatureSquadView && _entities.TryGetValue(dst, out HexEntityView dstView) && dstView is HexCreatureSquadView dstCreatureSquadView )
				{
					srcCreatureSquadView.MoveUnit(srcIndex, dstCreatureSquadView, dstIndex);
				}
			}
		}
		
		/// <summary>
		/// Pans to at most one target. Targets without a banner are skipped, and targets whose
		/// banner is already on screen are passed over. The first off-screen banner causes a pan
		/// and ends the loop. The extra lock taken here is released when the pan completes, on top
		/// of the locks MoveCameraTo takes itself.
		/// </summary>
		private void OnCreatureSquadsStartAttack(List<ulong> targetIds)
		{
			foreach (ulong targetId in targetIds)
			{
				if (_baners.TryGetValue(targetId, out HexBanerView banerView))
				{
					Vector3 position = banerView.transform.position;
					if (CameraHelper.IsVisible(position, _camera))
					{
						continue;
					}
					
					_locker.Lock(LOCK);
					MoveCameraTo(position, () => _locker.Unlock(LOCK));
					break;
				}
			}
		}

		/// <summary>
		/// Facing rule: flipX starts false, and every target whose x differs from the attacker's
		/// overwrites it, so the last such target wins. Example: attacker at x=2 with targets at
		/// x=5 then x=1 ends with flipX true. Targets at the same x leave it unchanged.
		/// </summary>
		private void OnCreatureSquadsAttackMelee(List<ulong> ids, List<ulong> targetIds)
		{
			foreach (ulong id in ids)
			{
				if (_entities.TryGetValue(id, out HexEntityView view) && view is HexCreatureSquadView creatureSquadView)
				{
					bool flipX = false;
					foreach (ulong targetId in targetIds)
					{
						if (_entities.TryGetValue(targetId, out HexEntityView targetView) && !Mathf.Approximately(view.Position.x, targetView.Position.x))
						{
							flipX = targetView.Position.x < view.Position.x;
						}
					}
					creatureSquadView.Attack(flipX);
				}
			}
		}
		
		/// <summary>
		/// Fires one projectile per pair of attacker and target tile. All tweens are joined into
		/// one sequence so they fly in parallel for 1.25 seconds. The lock is held until the whole
		/// sequence completes, and then the pooled renderers are returned. The projectile sprite
		/// comes from the first attacker's creature only, which must be a HexRangedCreature.
		/// </summary>
		private void OnCreatureSquadsAttackRanged(List<ulong> ids, List<Vector2Int> targets)
		{
			float projectileFlyingTime = 1.25f;
			HexRangedCreature rangedCreature = null;
			Sequence sequence = DOTween.Sequence();
			List<SpriteRenderer> projectiles = new List<SpriteRenderer>(ids.Count * targets.Count);
			_locker.Lock(LOCK);
			foreach (ulong id in ids)
			{
				if (_entities.TryGetValue(id, out HexEntityView view) && view is HexCreatureSquadView creatureSquadView)
				{
					if (rangedCreature == null)
					{
						rangedCreature = HexDatabase.Instance.GetCreature(view.Uid) as HexRangedCreature;
					}
					
					for (int i = 0; i < targets.Count; i++)
					{
						Vector3 start = view.Position;
						// The landing point is jittered within 0.25 units of the tile centre so
						// that several projectiles aimed at one tile spread out. The control point
						// is the midpoint raised 3 units, which gives the arc.
						Vector3 end = HexHelper.GetTilePosition(targets[i]) + (Vector3)UnityEngine.Random.insideUnitCircle * 0.25f;
						Vector3 center = (start + end) / 2 + Vector3.up * 3;
						
						SpriteRenderer projectile = SpriteRendererPool.Get();
						projectile.sprite = rangedCreature.Projectile;
						projectile.sortingOrder = SortingOrder.PROJECTILE;
						projectile.transform.position = start;
						projectiles.Add(projectile);
						Transform projectileTransform = projectile.transform;
						// The value runs linearly from 0 to 1 along the quadratic Bezier curve.
						// The sprite's right axis is turned along this step's movement so the
						// projectile points where it flies.
						sequence.Join(DOVirtual.Float(0, 1, projectileFlyingTime, value =>
						{
							Vector3 oldPosition = projectileTransform.position;
							Vector3 position = BezierHelper.Quadratic(start, center, end, value);
							projectileTransform.position = position;
							projectileTransform.right = (position - oldPosition).normalized;
						}).SetEase(Ease.Linear));
					}
					
					// Same facing rule as melee, using target tile centres: the last target with a
					// different x decides.
					bool flipX = false;
					foreach (Vector2Int target in targets)
					{
						Vector3 targetPosition = HexHelper.GetTilePosition(target);
						if (!Mathf.Approximately(view.Position.x, targetPosition.x))
						{
							flipX = targetPosition.x < view.Position.x;
						}
					}
					
					creatureSquadView.Attack(flipX);
				}
			}
			// Releasing pooled renderers and the lock together keeps the lock held for the full
			// flight of every projectile.
			sequence.OnComplete(() =>
			{
				foreach (SpriteRenderer projectile in projectiles)
				{
					SpriteRendererPool.Release(projectile);
				}
				_locker.Unlock(LOCK);
			});
		}

		/// <summary>
		/// After Surrender is called, the view is dropped from _entities, so later events for that
		/// id no longer reach it. The group's banner is destroyed and removed as well.
		/// </summary>
		private void OnCreatureSquadsSurrender(List<(ICreatureSquadModelForView, Vector2Int)> data)
		{
			foreach (var (squad, position) in data)
			{
				ulong id = squad.Id;
				if (_entities.TryGetValue(id, out HexEntityView view) && view is HexCreatureSquadView creatureSquadView)
				{
					creatureSquadView.Surrender(position);
					_entities.Remove(id);
				}
				
				if (_baners.TryGetValue(id, out HexBanerView banerView))
				{
					banerView.Destroy();
					_baners.Remove(id);
				}
			}
		}
		
		/// <summary>
		/// Each hit squad's view is updated on its own, but the banner is updated once with the
		/// whole allTargets list. That list must be non-empty, and its first entry's id must be the
		/// banner key.
		/// </summary>
		private void OnCreatureSquadsHit(List<ICreatureSquadModelForView> targets, List<ICreatureSquadModelForView> allTargets)
		{
			foreach (ICreatureSquadModelForView squad in targets)
			{
				if (_entities.TryGetValue(squad.Id, out HexEntityView view) && view is HexCreatureSquadView creatureView)
				{
					creatureView.Hit(squad);
				}
			}
			
			if (_baners.TryGetValue(allTargets[0].Id, out HexBanerView bannerView))
			{
				bannerView.UpdateHealth(allTargets);
			}
		}

		/// <summary>
		/// Forwards whether the group still has an action to its banner; ids without a banner are
		/// ignored.
		/// </summary>
		private void OnCreatureSquadUpdate(ulong id, bool hasAction)
		{
			if (_baners.TryGetValue(id, out HexBanerView banerView))
			{
				banerView.UpdateAction(hasAction);
			}
		}

		/// <summary>
		/// Visits every squad model and maps a child to its parent group id (ParentSquadId 0 means
		/// the squad is its own group). It then activates that group's banner when the squad's tile
		/// is visible; banners are never deactivated here.
		/// </summary>
		private void OnUpdateFogOfWar(bool[] mask, Vector2Int size)
		{
			foreach (HexCreatureSquadModel squad in _map.Model.GetEnumerable<HexCreatureSquadModel>(false))
			{
				ulong id = squad.ParentSquadId == 0 ? squad.Id : squad.ParentSquadId;
				if (_baners.TryGetValue(id, out HexBanerView banerView) && TacticalGameMediator.Instance.IsVisible(squad.Position))
				{
					banerView.Activate();
				}
			}
		}

		#endregion
	
		#region Interaction Panel

		private void AddInteractionEvents()
		{
			// Turn, battle-end, message and dialog handlers; RemoveInteractionEvents undoes
			// exactly these four.
			ITacticalEvents tacticalEvents = TacticalGameMediator.Instance.EventManager.Get<ITacticalEvents>();
			tacticalEvents.OnStartTurn += OnStartTurn;
			tacticalEvents.OnEndBattle += OnEndBattle;
			
			IInteractionEvents interactionEvents = TacticalGameMediator.Instance.EventManager.Get<IInteractionEvents>();
			interactionEvents.OnMessage += OnMessage;
			interactionEvents.OnDialog += OnDialog;
		}
		
		private void RemoveInteractionEvents()
		{
			ITacticalEvents events = TacticalGameMediator.Instance.EventManager.Get<ITacticalEvents>();
			events.OnStartTurn -= OnStartTurn;
			events.OnEndBattle -= OnEndBattle;
			
			IInteractionEvents interactionEvents = TacticalGameMediator.Instance.EventManager.Get<IInteractionEvents>();
			interactionEvents.OnMessage -= OnMessage;
			interactionEvents.OnDialog -= OnDialog;
		}
		
		/// <summary>
		/// Skips any message still showing so windows do not stack, then shows the own-turn or
		/// enemy-turn message depending on whose turn starts.
		/// </summary>
		private void OnStartTurn(Player player)
		{
			_messageWindow?.Skip();
			_messageWindow = BattleMessageWindow.Create(_canvas.transform, player == TacticalGameMediator.Instance.SelfPlayer ? BattleMessageWindow.Message.StartTurn : BattleMessageWindow.Message.EnemyTurn, 0.5f);
		}
		
		/// <summary>
		/// Same replace-and-show pattern, picking victory when the named player is the local one
		/// and defeat otherwise.
		/// </summary>
		private void OnEndBattle(Player player)
		{
			_messageWindow?.Skip();
			_messageWindow = BattleMessageWindow.Create(_canvas.transform, player == TacticalGameMediator.Instance.SelfPlayer ? BattleMessageWindow.Message.Victory : BattleMessageWindow.Message.Defeat, 1f);
		}

		/// <summary>
		/// Only messages addressed to the local player open a window; the chosen index is ignored
		/// and closing the window just skips the message.
		/// </summary>
		private void OnMessage(IDialogMessageForView messageForView, Player player)
		{
			if (player != TacticalGameMediator.Instance.SelfPlayer)
			{
				return;
			}

			DialogWindow.Create(GameClient.Instance.Canvas.transform, messageForView, null, index =>
			{
				messageForView.Skip();
			});
		}
		
		/// <summary>
		/// The choices object is passed as both window arguments, and the picked index goes
		/// straight back to SelectChoice.
		/// </summary>
		private void OnDialog(IDialogChoicesForView dialogChoicesForView, Player player)
		{
			if (player != TacticalGameMediator.Instance.SelfPlayer)
			{
				return;
			}

			DialogWindow.Create(GameClient.Instance.Canvas.transform, dialogChoicesForView, dialogChoicesForView, index =>
			{
				dialogChoicesForView.SelectChoice(index);
			});
		}
		
		#endregion
		
		/// <summary>
		/// Raised with the selected group's id on selection and with 0 when a selection ends.
		/// </summary>
		public event Action<ulong> OnCreatureSquadSelected;
		/// <summary>
		/// Raised with the hovered squad's id when it can act, otherwise with 0.
		/// </summary>
		public event Action<ulong> OnCreatureSquadHovered;

		/// <summary>
		/// Base of the selection state machine. UpdateSelection calls the current state's Update
		/// every frame. All states share one PlacementData instance, so Switch hands placements
		/// made so far to the next state. Disable ends selection: it runs the state's OnDisable
		/// hook, clears the view's reference, resets the group's highlight and reports 0.
		/// </summary>
		private abstract class SelectionLogic
		{
			/// <summary>
			/// Releasing a drag more than this many hexes from every placed target cancels the
			/// order instead of sending it.
			/// </summary>
			private const int CANCEL_RANGE = 4; // Hexes
			
			protected TacticalMapView _view;
			
			protected PlacementData _placementData;

			public abstract void Update(bool interactable);

			public SelectionLogic(TacticalMapView view, PlacementData placementData)
			{
				_view = view;
				_placementData = placementData;
			}

			/// <summary>
			/// Linear scan of the selected group; true for any member id, not just the clicked one.
			/// </summary>
			public bool IsSelected(ulong id)
			{
				foreach (ICreatureSquadModelForView squad in _placementData.squads)
				{
					if (squad.Id == id)
					{
						return true;
					}
				}

				return false;
			}

			/// <summary>
			/// The new state is built by the caller before this runs, so its constructor takes
			/// effect before the old state's OnDisable.
			/// </summary>
			public void Switch(SelectionLogic logic)
			{
				OnDisable();
				_view._selectionLogic = logic;
			}

			/// <summary>
			/// The subclass hook runs first so that enemy highlights are cleared before the
			/// selected group is reset. Afterwards _selectionLogic is null, which UpdateSelection
			/// checks to stop for the frame.
			/// </summary>
			public void Disable()
			{
				OnDisable();
				_view._selectionLogic = null;
				_view.SetSelectionState(_placementData.squads, SquadSelectionState.None);
				_view.OnCreatureSquadSelected?.Invoke(0);
			}

			/// <summary>
			/// Rebuilds both areas from scratch. One list is handed to the mediator for every squad
			/// and is not cleared between calls. Each squad's own starting tile is appended after
			/// its call, so standing still is always reachable. The attackable area is every
			/// reachable tile plus its six neighbours. Example: one squad reaching 10 other tiles
			/// gives 11 reachable tiles, and the attackable set adds the ring around them.
			/// </summary>
			protected virtual void FillReachableArea()
			{
				_placementData.oddReachableArea.Clear();
				_placementData.oddAttackableArea.Clear();
				
				var path = new List<Vector2Int>();
				for (int i = 0; i < _placementData.squads.Count; i++)
				{
					TacticalGameMediator.Instance.GetReachableBySquadArea(_placementData.squads[i].Id, path, _placementData.oddSquadsPositions);
					path.Add(_placementData.oddSquadsPositions[i]);
				}
				
				foreach (Vector2Int oddPosition in path)
				{
					_placementData.oddReachableArea.Add(oddPosition);
					Vector2Int axialPosition = HexHelper.OddToAxial(oddPosition);
					// Neighbours are taken in axial coordinates, where the six direction offsets
					// are fixed, and then converted back for storage.
					for (int i = 0; i < 6; i++)
					{
						_placementData.oddAttackableArea.Add(HexHelper.AxialToOdd(axialPosition + HexHelper.AXIAL_DIRECTIONS[i]));
					}
				}
			}

			/// <summary>
			/// Immediate-mode drawing, so it must run every frame; each tile is tinted with its
			/// terrain's selection tint.
			/// </summary>
			protected void DrawReachableArea()
			{
				if (_placementData.oddReachableArea.Count > 0)
				{
					Sprite sprite = HexDatabase.Instance.Mask.GetSelectionSprite();
					foreach (var i in _placementData.oddReachableArea)
					{
						ImmediateSpriteRenderer.DrawSprite(HexHelper.GetTilePosition(i), sprite, SortingOrder.PATH, _view.TerrainView.GetTerrain(i).SelectionTint);
					}
				}
			}

			/// <summary>
			/// Places the squads still unplaced, one per iteration. Each iteration picks the
			/// reachable tile nearest the target, assigns it to the nearest unplaced squad and
			/// recomputes the area, which the subclass overrides shrink to tiles next to placed
			/// ones. Example: 3 squads with 1 placed runs 2 iterations. An empty area adds nothing
			/// in that iteration. Ties go to whichever tile the HashSet yields first.
			/// </summary>
			protected void PlaceSquadsNearbyToTarget(Vector2Int targetPosition)
			{
				int count = _placementData.squads.Count - _placementData.oddTargets.Count;
				Vector2Int axialTargetPosition = HexHelper.OddToAxial(targetPosition);
				for (int i = 0; i < count; i++)
				{
					Vector2Int closest = HexHelper.INVALID_POSITION;
					int minDistance = Int32.MaxValue;
					
					foreach (Vector2Int oddPosition in _placementData.oddReachableArea)
					{
						Vector2Int axialPosition = HexHelper.OddToAxial(oddPosition);
						int distance = HexHelper.AxialDistance(axialTargetPosition, axialPosition);
						if (distance < minDistance)
						{
							minDistance = distance;
							closest = axialPosition;
						}
					}

					if (minDistance != Int32.MaxValue)
					{
						_placementData.oddTargets.Add(GetClosestSquad(closest), HexHelper.AxialToOdd(closest));
					}
					
					FillReachableArea();
				}
			}

			/// <summary>
			/// Returns the unplaced squad whose current tile is nearest the given axial position,
			/// with ties going to the earlier squad in the list. It returns 0 when every squad is
			/// already placed.
			/// </summary>
			protected ulong GetClosestSquad(Vector2Int axialPosition)
			{
				int minDistance = Int32.MaxValue;
				ulong closestId = 0;
				foreach (ICreatureSquadModelForView squad in _placementData.squads)
				{
					if (!_placementData.oddTargets.ContainsKey(squad.Id))
					{
						int distance = HexHelper.AxialDistance(HexHelper.OddToAxial(squad.Position), axialPosition);
						if (distance < minDistance)
						{
							minDistance = distance;
							closestId = squad.Id;
						}
					}
				}

				return closestId;
			}

			/// <summary>
			/// True only when the position is more than CANCEL_RANGE hexes from every placed
			/// target, and also when nothing is placed. Callers send the order when it returns
			/// false. Example: a release 4 hexes from a target returns false and commits; 5 or more
			/// from all targets returns true and cancels.
			/// </summary>
			protected bool IsInCancelRange(Vector2Int position)
			{
				Vector2Int axialPosition = HexHelper.OddToAxial(position);
				bool result = true;
				foreach (var kvp in _placementData.oddTargets)
				{
					if (HexHelper.AxialDistance(HexHelper.OddToAxial(kvp.Value), axialPosition) <= CANCEL_RANGE)
					{
						result = false;
					}
				}

				return result;
			}

			protected virtual void OnDisable()
			{
				
			}
		}
		
		/// <summary>
		/// State shared across selection states. mainId is the clicked squad and creature is the
		/// first squad's definition. squads and oddSquadsPositions are the group and its starting
		/// tiles in matching order. oddTargets maps squad id to destination as placements are made,
		/// and the two area sets are rebuilt by FillReachableArea.
		/// </summary>
		private class PlacementData
		{
			public ulong mainId;
			public HexCreature creature;
			public HashSet<Vector2Int> oddReachableArea = new HashSet<Vector2Int>();
			public HashSet<Vector2Int> oddAttackableArea = new HashSet<Vector2Int>();
			public List<ICreatureSquadModelForView> squads = new List<ICreatureSquadModelForView>();
			public List<Vector2Int> oddSquadsPositions = new List<Vector2Int>();
			public Dictionary<ulong, Vector2Int> oddTargets = new Dictionary<ulong, Vector2Int>();
		}
		
		/// <summary>
		/// First selection state, which previews a formation move or an attack under the cursor.
		/// _oddTargets is the rigid formation at the cursor and _oddResults the proposed tile per
		/// squad, INVALID_POSITION where none was found. _axialOffsets holds each squad's offset
		/// from the first squad, and _content is the cached hover result.
		/// </summary>
		private class SelectAndAutoPlaceSquadsLogic : SelectionLogic
		{
			private Vector2Int[] _oddTargets;
			private Vector2Int[] _oddResults;
			private Vector2Int[] _axialOffsets;
			private (HexContent, Vector2Int) _content;
			private List<ICreatureSquadModelForView> _attackableEnemySquads = new List<ICreatureSquadModelForView>();
			private List<ICreatureSquadModelForView> _hoveredEnemySquads = new List<ICreatureSquadModelForView>();

			/// <summary>
			/// Order matters: offsets are taken relative to the first squad, and the reachable and
			/// attackable areas must exist before FillAndShowAttackableSquads reads the attackable
			/// set. GetAllSquads must return at least one squad, and both working arrays are sized
			/// to the group.
			/// </summary>
			public SelectAndAutoPlaceSquadsLogic(TacticalMapView view, ulong id) : base(view, new PlacementData {mainId = id})
			{
				TacticalGameMediator.Instance.GetAllSquads(id, _placementData.squads);
				_placementData.oddSquadsPositions = _placementData.squads.Select(s => s.Position).ToList();
				_axialOffsets = _placementData.oddSquadsPositions.Select(p => HexHelper.OddToAxial(p) - HexHelper.OddToAxial(_placementData.oddSquadsPositions[0])).ToArray();
				_placementData.creature = HexDatabase.Instance.GetCreature(_placementData.squads[0].Uid);
				
				_view.SetSelectionState(_placementData.squads, SquadSelectionState.Selected);
				FillReachableArea();
				FillAndShowAttackableSquads();
				
				int count = _placementData.oddSquadsPositions.Count;
				_oddTargets = new Vector2Int[count];
				_oddResults = new Vector2Int[count];
			}

			public override void Update(bool interactable)
			{
				if (interactable)
				{
					Vector3 position = _view.GetCursorWorldPosition();
					// Content is refreshed only while the left button is neither held nor just
					// clicked, so the target picked at press time stays fixed through the click or
					// drag.
					if (!ControlHandler.Instance.IsLeftPressed && !ControlHandler.Instance.WasLeftClicked)
					{
						_content = _view.GetContent(position);
					}
					var (content, gridPosition) = _content;
					bool isEnemy = content.Type == HexContent.ContentType.CreatureSquad && content.Player != TacticalGameMediator.Instance.SelfPlayer;
					HoverSquads(isEnemy ? content.Id : 0);

					if (isEnemy)
					{
						// Ranged mode is chosen by the distance from the first squad's starting
						// tile. An adjacent group means melee, Range or less means ranged, and
						// MaxRange or less means area fire. Anything farther leaves every flag
						// false, which shows the red cursor and ignores clicks. Proposed tiles are
						// cleared, so no movement dots are drawn.
						if (_placementData.creature is HexRangedCreature rangedCreature)
						{
							bool drawMelee = false;
							bool drawRanged = false;
							bool drawAOE = false;
							int AOERadius = 0;
							ClearPositions();
							if (TacticalGameMediator.Instance.AreSquadsNearby(_placementData.mainId, content.Id))
							{
								drawMelee = true;
							}
							else
							{
								int distance = HexHelper.AxialDistance(HexHelper.OddToAxial(_placementData.oddSquadsPositions[0]), HexHelper.OddToAxial(gridPosition));
								if (distance <= rangedCreature.Range)
								{
									drawRanged = true;
								}
								else if (distance <= rangedCreature.MaxRange)
								{
									drawAOE = true;
								}
								
								if (drawAOE)
								{
									Sprite sprite = HexDatabase.Instance.Mask.GetSelectionSprite();
									Vector3Int cube = HexHelper.OddToCube(gridPosition);
									// Area fire uses radius 2 past the midpoint of Range and
									// MaxRange (integer division), otherwise 1. Example: Range 4,
									// MaxRange 8 gives midpoint 6, so distance 7 gives radius 2
									// and distance 5 or 6 gives 1.
									AOERadius = distance > (rangedCreature.Range + rangedCreature.MaxRange) / 2 ? 2 : 1;
									// The (x, y, z) cube offsets with x+y+z == 0 inside the bound
									// form a hex disk: 7 tiles for radius 1 and 19 for radius 2.
									for (int x = -AOERadius; x <= AOERadius; x++)
									{
										for (int y = -AOERadius; y <= AOERadius; y++)
										{
											for (int z = -AOERadius; z <= AOERadius; z++)
											{
												if (x + y + z == 0)
												{
													ImmediateSpriteRenderer.DrawSprite(HexHelper.GetTilePosition(HexHelper.CubeToOdd(cube + new Vector3Int(x, y, z))), sprite, SortingOrder.PATH, Color.green);
												}
											}	
										}	
									}
								}
							}

							// At most one mode flag is true. Disable runs before the order is
							// sent, so the selection is torn down first.
							if (ControlHandler.Instance.WasLeftClicked && ClickCooldown.TryClick(1))
							{
								if (drawMelee)
								{
									Disable();
									TacticalGameMediator.Instance.AttackSquadsMelee(_placementData.mainId, content.Id);
								}
								else if (drawAOE)
								{
									Disable();
									TacticalGameMediator.Instance.AttackSquadsRangedAOE(_placementData.mainId, gridPosition, AOERadius);
								}
								else if (drawRanged)
								{
									Disable();
									TacticalGameMediator.Instance.AttackSquadsRanged(_placementData.mainId, content.Id);
								}
							}
							
							ImmediateSpriteRenderer.DrawSprite(position, drawMelee ? _view._greenAttack : drawRanged ? _view._greenShoot : (drawAOE ? _view._greenHalfShoot : _view._redShoot), SortingOrder.CURSOR);
						}
						else
						{
							// Melee units need a proposed tile for every squad. On click each
							// proposed tile goes to the nearest still-unplaced squad, and the
							// combined move-and-attack order is sent.
							bool canMove = FindNearbyAttackPositions(gridPosition, content.Id);
							ImmediateSpriteRenderer.DrawSprite(position, canMove ? _view._greenAttack : _view._redAttack, SortingOrder.CURSOR);
							if (canMove && ControlHandler.Instance.WasLeftClicked && ClickCooldown.TryClick(1))
							{
								for (int i = 0; i < _oddResults.Length; i++)
								{
									_placementData.oddTargets.Add(GetClosestSquad(HexHelper.OddToAxial(_oddResults[i])), _oddResults[i]);
								}
								
								Disable();
								TacticalGameMediator.Instance.MoveAndAttackSquadsMelee(_placementData.oddTargets, content.Id);
							}
						}
					}
					else
					{
						// On click the proposed tiles are assigned the same way. No order is sent
						// when every squad would stay where it stands.
						bool canMove = FindNearbyMovementPositions(gridPosition);
						if (canMove && ControlHandler.Instance.WasLeftClicked && ClickCooldown.TryClick(1))
						{
							for (int i = 0; i < _oddResults.Length; i++)
							{
								_placementData.oddTargets.Add(GetClosestSquad(HexHelper.OddToAxial(_oddResults[i])), _oddResults[i]);
							}
						
							Disable();
							if (IsPositionAndTargetDifferent())
							{
								TacticalGameMediator.Instance.MoveSquads(_placementData.oddTargets);
							}
						}
					}
					
					// For an enemy hover, each proposed tile shows the direction sprite of the
					// first neighbour, in direction order 0..5, that holds a hovered enemy squad.
					// If there is none, it shows a green dot.
					for (int i = 0; i < _oddResults.Length; i++)
					{
						if (_oddResults[i] != HexHelper.INVALID_POSITION)
						{
							if (isEnemy)
							{
								Sprite attackDirectionSprite = null;
								Vector2Int axial = HexHelper.OddToAxial(_oddResults[i]);
								for (int j = 0; j < 6; j++)
								{
									if (CanAttack(HexHelper.AxialToOdd(axial + HexHelper.AXIAL_DIRECTIONS[j])))
									{
										attackDirectionSprite = _view._attackDirections[j];
										break;
									}
								}

								if (attackDirectionSprite == null)
								{
									attackDirectionSprite = _view._greenDot;
								}
								ImmediateSpriteRenderer.DrawSprite(HexHelper.GetTilePosition(_oddResults[i]), attackDirectionSprite, SortingOrder.PATH);
							}
							else
							{
								ImmediateSpriteRenderer.DrawSprite(HexHelper.GetTilePosition(_oddResults[i]), _view._greenDot, SortingOrder.PATH);
							}
						}
					}

					// Starting a drag switches to manual placement, keeping the shared data.
					// Toward an enemy this needs the tile to be in the attackable area; otherwise
					// the tile must be reachable.
					if (ControlHandler.Instance.IsStartingDragging && ClickCooldown.TryClick(1))
					{
						if (isEnemy)
						{
							if (_placementData.oddAttackableArea.Contains(gridPosition))
							{
								Switch(new PlaceSquadsManuallyAttackMeleeLogic(_view, _placementData, content.Id));
							}
						}
						else if (_placementData.oddReachableArea.Contains(gridPosition))
						{
							Switch(new PlaceSquadsManuallyMovementLogic(_view, _placementData, gridPosition));
						}
					}

					if (ControlHandler.Instance.WasRightClicked && ClickCooldown.TryClick(1))
					{
						Disable();
					}
				}

				// Runs even when not interactable, so the reachable area stays drawn while the
				// pointer is over UI.
				DrawReachableArea();
			}

			protected override void OnDisable()
			{
				ClearAttackableSquads();
			}

			private void ClearPositions()
			{
				for (int i = 0; i < _oddResults.Length; i++)
				{
					_oddResults[i] = HexHelper.INVALID_POSITION;
				}
			}

			/// <summary>
			/// Candidates are reachable tiles next to any squad of the enemy group that lies in the
			/// attackable area. The first result minimises distance from the first squad plus
			/// distance to the hovered tile. Each later result is a candidate adjacent to the
			/// chosen tiles; if none exists, it is the reachable neighbour of the chosen tiles
			/// nearest the hovered tile. Success is judged by the last slot only.
			/// </summary>
			private bool FindNearbyAttackPositions(Vector2Int targetPosition, ulong enemyId)
			{
				ClearPositions();
				
				List<ICreatureSquadModelForView> enemies = new List<ICreatureSquadModelForView>();
				TacticalGameMediator.Instance.GetAllSquads(enemyId, enemies);
				
				HashSet<Vector2Int> target = new HashSet<Vector2Int>();
				bool canAttack = false;
				foreach (ICreatureSquadModelForView squad in enemies)
				{
					if (_placementData.oddAttackableArea.Contains(squad.Position))
					{
						canAttack = true;
						Vector2Int axialAttackedSquad = HexHelper.OddToAxial(squad.Position);
						for (int i = 0; i < 6; i++)
						{
							Vector2Int axial = axialAttackedSquad + HexHelper.AXIAL_DIRECTIONS[i];
							Vector2Int odd = HexHelper.AxialToOdd(axial);
							if (_placementData.oddReachableArea.Contains(odd))
							{
								target.Add(axial);
							}
						}
					}
				}

				if (!canAttack)
				{
					return false;
				}
				
				// Axial work coordinates; results and candidates are kept axial and converted only
				// when written to _oddResults.
				Vector2Int axialSquadPosition = HexHelper.OddToAxial(_placementData.oddSquadsPositions[0]);
				Vector2Int axialTargetPosition = HexHelper.OddToAxial(targetPosition);
				HashSet<Vector2Int> results = new HashSet<Vector2Int>();
				
				Vector2Int closest = HexHelper.INVALID_POSITION;
				int minDistance = Int32.MaxValue;
				
				foreach (Vector2Int axial in target)
				{
					int distance = HexHelper.AxialDistance(axialSquadPosition, axial) + HexHelper.AxialDistance(axialTargetPosition, axial);
					if (distance < minDistance)
					{
						minDistance = distance;
						closest = axial;
					}
				}

				if (minDistance != Int32.MaxValue)
				{
					_oddResults[0] = HexHelper.AxialToOdd(closest);
					results.Add(closest);
				}
				else
				{
					return false;
				}

				// Example: 3 squads and 2 adjacent candidates put slots 0 and 1 on candidates, and
				// slot 2 falls back to the nearest reachable neighbour.
				for (int i = 1; i < _oddResults.Length; i++)
				{
					bool isFound = false;

					foreach (Vector2Int axial in results)
					{
						for (int j = 0; j < 6; j++)
						{
							Vector2Int nextNeighbour = axial + HexHelper.AXIAL_DIRECTIONS[j];
							if (!results.Contains(nextNeighbour) && target.Contains(nextNeighbour))
							{
								_oddResults[i] = HexHelper.AxialToOdd(nextNeighbour);
								isFound = true;
								results.Add(nextNeighbour);
								break;
							}
						}
						
						if (isFound)
						{
							break;
						}
					}
					
					if (!isFound)
					{
						closest = HexHelper.INVALID_POSITION;
						minDistance = Int32.MaxValue;
						foreach (Vector2Int axial in results)
						{
							for (int j = 0; j < 6; j++)
							{
								var neighbour = axial + HexHelper.AXIAL_DIRECTIONS[j];
								if (!results.Contains(neighbour))
								{
									Vector2Int oddNeighbour = HexHelper.AxialToOdd(neighbour);
									if (_placementData.oddReachableArea.Contains(oddNeighbour))
									{
										int distance = HexHelper.AxialDistance(axialTargetPosition, neighbour);
										if (distance < minDistance)
										{
											closest = neighbour;
											minDistance = distance;
										}
									}
								}
							}
						}

						if (minDistance != Int32.MaxValue)
						{
							_oddResults[i] = HexHelper.AxialToOdd(closest);
							results.Add(closest);
						}
					}
				}
				
				return _oddResults[_oddResults.Length - 1] != HexHelper.INVALID_POSITION;
			}

			/// <summary>
			/// First tries the rigid formation: cursor tile plus each squad's axial offset. If
			/// every tile is reachable, it is used as is. Example: offsets (0,0), (1,0), (0,1)
			/// around cursor T give T, T+(1,0), T+(0,1). Otherwise it starts from the reachable
			/// tile nearest the cursor and grows a connected group, each step taking the reachable
			/// neighbour nearest the cursor.
			/// </summary>
			private bool FindNearbyMovementPositions(Vector2Int oddTargetPosition)
			{
				Vector2Int axialTargetPosition = HexHelper.OddToAxial(oddTargetPosition);
				for (int i = 0; i < _oddResults.Length; i++)
				{
					_oddTargets[i] = HexHelper.AxialToOdd(axialTargetPosition + _axialOffsets[i]);
				}

				bool walkable = true;
				for (int i = 0; i < _oddTargets.Length; i++)
				{
					_oddResults[i] = _oddTargets[i];
					if (!_placementData.oddReachableArea.Contains(_oddTargets[i]))
					{
						walkable = false;
					}
				}
				
				if (!walkable)
				{
					HashSet<Vector2Int> result = new HashSet<Vector2Int>();
					ClearPositions();
					Vector2Int closest = HexHelper.INVALID_POSITION;
					int minDistance = Int32.MaxValue;
					foreach (Vector2Int oddPosition in _placementData.oddReachableArea)
					{
						Vector2Int axialPosition = HexHelper.OddToAxial(oddPosition);
						int distance = HexHelper.AxialDistance(axialTargetPosition, axialPosition);
						if (distance < minDistance)
						{
							minDistance = distance;
							closest = axialPosition;
						}
					}

					if (minDistance != Int32.MaxValue)
					{
						_oddResults[0] = HexHelper.AxialToOdd(closest);
						result.Add(closest);
					}
					else
					{
						return false;
					}
					
					for (int i = 1; i < _oddTargets.Length; i++)
					{
						closest = HexHelper.INVALID_POSITION;
						minDistance = Int32.MaxValue;

						foreach (Vector2Int axial in result)
						{
							for (int j = 0; j < 6; j++)
							{
								var neighbour = axial + HexHelper.AXIAL_DIRECTIONS[j];
								Vector2Int oddNeighbour = HexHelper.AxialToOdd(neighbour);
								if (!result.Contains(neighbour) && _placementData.oddReachableArea.Contains(oddNeighbour))
								{
									int distance = HexHelper.AxialDistance(axialTargetPosition, neighbour);
									if (distance < minDistance)
									{
										closest = neighbour;
										minDistance = distance;
									}
								}
							}
						}
						
						// A step that finds no free reachable neighbour leaves its slot
						// INVALID_POSITION, and the return value then depends on the last slot.
						if (minDistance != Int32.MaxValue)
						{
							_oddResults[i] = HexHelper.AxialToOdd(closest);
							result.Add(closest);
						}
					}
				}

				return _oddResults[_oddResults.Length - 1] != HexHelper.INVALID_POSITION;
			}
			
			/// <summary>
			/// Rebuilds enemy highlights. A ranged creature marks every enemy within MaxRange of
			/// the first squad. Any creature marks enemies standing in the attackable area. Each
			/// qualifying squad pulls in its whole group through its parent id.
			/// </summary>
			private void FillAndShowAttackableSquads()
			{
				if (_attackableEnemySquads.Count > 0)
				{
					ClearAttackableSquads();
				}
				
				IEnumerable<HexCreatureSquadModel> enemies = _view.Map.Model.GetEnumerable<HexCreatureSquadModel>(false).Where(s => s.Player != TacticalGameMediator.Instance.SelfPlayer);
				HexCreature creature = _placementData.creature;
				if (creature is HexRangedCreature rangedCreature)
				{
					foreach (ulong parentId in enemies
					                           .Where(s => HexHelper.AxialDistance(HexHelper.OddToAxial(_placementData.oddSquadsPositions[0]), HexHelper.OddToAxial(s.Position)) <= rangedCreature.MaxRange)
					                           .Select(s => s.ParentSquadId == 0 ? s.Id : s.ParentSquadId))
					{
						TacticalGameMediator.Instance.GetAllSquads(parentId, _attackableEnemySquads);
					}
				}
				
				foreach (ulong parentId in enemies
				                           .Where(s => _placementData.oddAttackableArea.Contains(s.Position))
				                           .Select(s => s.ParentSquadId == 0 ? s.Id : s.ParentSquadId))
				{
					TacticalGameMediator.Instance.GetAllSquads(parentId, _attackableEnemySquads);
				}
				
				ShowAttackableSquads();
			}

			/// <summary>
			/// Resets the highlight before emptying the list, so no squad is left marked.
			/// </summary>
			private void ClearAttackableSquads()
			{
				_view.SetSelectionState(_attackableEnemySquads, SquadSelectionState.None);
				_attackableEnemySquads.Clear();
			}
			
			private void ShowAttackableSquads()
			{
				_view.SetSelectionState(_attackableEnemySquads, SquadSelectionState.AttackableEnemy);
			}

			/// <summary>
			/// Previously hovered squads go back to the attackable state, not to none, because they
			/// are still attackable. Only squads in the attackable list get the hover highlight.
			/// </summary>
			private void HoverSquads(ulong id)
			{
				if (_hoveredEnemySquads.Count > 0)
				{
					_view.SetSelectionState(_hoveredEnemySquads, SquadSelectionState.AttackableEnemy);
					_hoveredEnemySquads.Clear();
				}
				
				if (id != 0 && _attackableEnemySquads.Any(s => s.Id == id))
				{
					TacticalGameMediator.Instance.GetAllSquads(id, _hoveredEnemySquads);
					_view.SetSelectionState(_hoveredEnemySquads, SquadSelectionState.HoveredEnemy);
				}
			}

			/// <summary>
			/// True when the tile holds one of the currently hovered enemy squads; used to choose
			/// attack direction sprites.
			/// </summary>
			private bool CanAttack(Vector2Int oddPosition)
			{
				foreach (ICreatureSquadModelForView squad in _hoveredEnemySquads)
				{
					if (oddPosition == squad.Position)
					{
						return true;
					}
				}

				return false;
			}

			/// <summary>
			/// False only when every squad's current tile is already among the targets, which means
			/// the click would not move anything.
			/// </summary>
			private bool IsPositionAndTargetDifferent()
			{
				foreach (ICreatureSquadModelForView squad in _placementData.squads)
				{
					if (!_placementData.oddTargets.Values.Contains(squad.Position))
					{
						return true;
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Manual melee placement during a drag. Each frame, the cursor tile is assigned to the
		/// nearest unplaced squad if it lies in the restricted area, which then shrinks. On
		/// release, unless the release is outside cancel range, it fills the remaining squads near
		/// the target group's first squad and sends the move-and-attack order.
		/// </summary>
		private class PlaceSquadsManuallyAttackMeleeLogic : SelectionLogic
		{
			private ulong _targetId;
			private List<ICreatureSquadModelForView> _targetSquads = new List<ICreatureSquadModelForView>();

			public PlaceSquadsManuallyAttackMeleeLogic(TacticalMapView view, PlacementData placementData, ulong targetId) : base(view, placementData)
			{
				TacticalGameMediator.Instance.GetAllSquads(targetId, _targetSquads);
				_targetId = targetId;
				FillReachableArea();
			}

			public override void Update(bool interactable)
			{
				if (interactable)
				{
					Vector3 position = _view.GetCursorWorldPosition();
					// Unlike the first state, the content is read fresh every frame because the
					// drag is already under way.
					var (_, gridPosition) = _view.GetContent(position);
					if (_placementData.oddReachableArea.Count > 0 && _placementData.oddReachableArea.Contains(gridPosition))
					{
						// A tile cannot be assigned twice because placed tiles are removed from
						// the area. Once every squad is placed the area is emptied, so no more Add
						// calls happen.
						_placementData.oddTargets.Add(GetClosestSquad(HexHelper.OddToAxial(gridPosition)), gridPosition);
						FillReachableArea();
					}

					foreach (KeyValuePair<ulong, Vector2Int> kvp in _placementData.oddTargets)
					{
						Sprite attackDirectionSprite = null;
						Vector2Int axial = HexHelper.OddToAxial(kvp.Value);
						for (int j = 0; j < 6; j++)
						{
							if (CanAttack(HexHelper.AxialToOdd(axial + HexHelper.AXIAL_DIRECTIONS[j])))
							{
								attackDirectionSprite = _view._attackDirections[j];
								break;
							}
						}

						if (attackDirectionSprite == null)
						{
							attackDirectionSprite = _view._greenDot;
						}
						ImmediateSpriteRenderer.DrawSprite(HexHelper.GetTilePosition(kvp.Value), attackDirectionSprite, SortingOrder.PATH);
					}

					// Disable runs first; the release tile alone decides between sending and
					// cancelling.
					if (ControlHandler.Instance.IsEndingDragging)
					{
						Disable();
						if (!IsInCancelRange(gridPosition))
						{
							if (_placementData.oddTargets.Count < _placementData.squads.Count)
							{
								PlaceSquadsNearbyToTarget(_targetSquads[0].Position);
							}
							TacticalGameMediator.Instance.MoveAndAttackSquadsMelee(_placementData.oddTargets, _targetId);
						}
					}
					
					if (ControlHandler.Instance.WasRightClicked && ClickCooldown.TryClick(1))
					{
						Disable();
					}
				}
				
				DrawReachableArea();
			}

			/// <summary>
			/// Once all squads are placed the area becomes empty. Otherwise the full area is
			/// narrowed to reachable tiles next to placed targets, or next to the enemy squads
			/// while nothing is placed, and placed tiles are excluded. So the first squad must
			/// stand beside an enemy and each later one beside a placed squad.
			/// </summary>
			protected override void FillReachableArea()
			{
				if (_placementData.oddTargets.Values.Count == _placementData.squads.Count)
				{
					_placementData.oddReachableArea.Clear();
					return;
				}

				base.FillReachableArea();

				List<Vector2Int> newReachableArea = new List<Vector2Int>();
				
				IEnumerable<Vector2Int> oddTargets = _placementData.oddTargets.Values;
				if (_placementData.oddTargets.Count == 0)
				{
					oddTargets = oddTargets.Union(_targetSquads.Select(s => s.Position));
				}
				
				foreach (Vector2Int oddTarget in oddTargets)
				{
					var axialAttackedSquad = HexHelper.OddToAxial(oddTarget);
					for (int i = 0; i < 6; i++)
					{
						Vector2Int odd = HexHelper.AxialToOdd(axialAttackedSquad + HexHelper.AXIAL_DIRECTIONS[i]);
						if (_placementData.oddReachableArea.Contains(odd) && !_placementData.oddTargets.Values.Contains(odd))
						{
							newReachableArea.Add(odd);
						}
					}
				}

				_placementData.oddReachableArea.Clear();
				_placementData.oddReachableArea.UnionWith(newReachableArea);
			}

			/// <summary>
			/// True when the tile holds any squad of the attacked group, which picks the direction
			/// sprite for a placed tile.
			/// </summary>
			private bool CanAttack(Vector2Int oddPosition)
			{
				foreach (ICreatureSquadModelForView squad in _targetSquads)
				{
					if (oddPosition == squad.Position)
					{
						return true;
					}
				}

				return false;
			}
		}
		
		/// <summary>
		/// Manual movement placement. The drag-start tile is assigned at once to the nearest squad.
		/// Further tiles must touch already placed ones, and on release the rest are filled near
		/// the release tile before MoveSquads is sent.
		/// </summary>
		private class PlaceSquadsManuallyMovementLogic : SelectionLogic
		{
			public PlaceSquadsManuallyMovementLogic(TacticalMapView view, PlacementData placementData, Vector2Int target) : base(view, placementData)
			{
				_placementData.oddTargets.Add(GetClosestSquad(HexHelper.OddToAxial(target)), target);
				FillReachableArea();
			}
			
			public override void Update(bool interactable)
			{
				if (interactable)
				{
					Vector3 position = _view.GetCursorWorldPosition();
					var (_, gridPosition) = _view.GetContent(position);
					if (_placementData.oddReachableArea.Count > 0 && _placementData.oddReachableArea.Contains(gridPosition))
					{
						_placementData.oddTargets.Add(GetClosestSquad(HexHelper.OddToAxial(gridPosition)), gridPosition);
						FillReachableArea();
					}
					
					foreach (KeyValuePair<ulong, Vector2Int> kvp in _placementData.oddTargets)
					{
						ImmediateSpriteRenderer.DrawSprite(HexHelper.GetTilePosition(kvp.Value), _view._greenDot, SortingOrder.PATH);
					}

					if (ControlHandler.Instance.IsEndingDragging)
					{
						Disable();
						if (!IsInCancelRange(gridPosition))
						{
							if (_placementData.oddTargets.Count < _placementData.squads.Count)
							{
								PlaceSquadsNearbyToTarget(gridPosition);
							}
							TacticalGameMediator.Instance.MoveSquads(_placementData.oddTargets);
						}
					}
					
					if (ControlHandler.Instance.WasRightClicked && ClickCooldown.TryClick(1))
					{
						Disable();
					}
				}
				
				DrawReachableArea();
			}

			/// <summary>
			/// Same narrowing as the melee state, but only placed tiles seed it, because the first
			/// placement comes from the constructor.
			/// </summary>
			protected override void FillReachableArea()
			{
				if (_placementData.oddTargets.Values.Count == _placementData.squads.Count)
				{
					_placementData.oddReachableArea.Clear();
					return;
				}

				base.FillReachableArea();
				
				List<Vector2Int> newReachableArea = new List<Vector2Int>();
				foreach (Vector2Int oddTarget in _placementData.oddTargets.Values)
				{
					var axialTarget = HexHelper.OddToAxial(oddTarget);
					for (int i = 0; i < 6; i++)
					{
						Vector2Int odd = HexHelper.AxialToOdd(axialTarget + HexHelper.AXIAL_DIRECTIONS[i]);
						if (_placementData.oddReachableArea.Contains(odd) && !_placementData.oddTargets.Values.Contains(odd))
						{
							newReachableArea.Add(odd);
						}
					}
				}
				
				_placementData.oddReachableArea.Clear();
				_placementData.oddReachableArea.UnionWith(newReachableArea);
			}
		}

		/// <summary>
		/// _zoomSpeed is the size change per scroll step, _snapThreshold a relative size
		/// difference, _snapSpeed the size change per second while snapping, and _zoomSnapDelay the
		/// idle seconds before a snap is considered.
		/// </summary>
		[SerializeField, Space] [Header("Camera Controls")] private float _zoomSpeed = 1;
		[SerializeField] private float _snapThreshold = 0.1f;
		[SerializeField] private float _snapSpeed = 5f;
		[SerializeField] private float _zoomSnapDelay = 1f;
		[SerializeField] private float _slowZoomMultiplier = 0.5f;

		/// <summary>
		/// Camera size when the view was enabled; the zoom levels are multiples of it, and it is
		/// restored on disable.
		/// </summary>
		private float _previousOrthographicSize;
		private float _minOrthographicSize;
		private float _maxOrthographicSize;
		private float _zoomIdleTimer;
		private bool _isSnapping;
		private float _snapTargetSize;

		/// <summary>
		/// The first entry sets the widest zoom and the last the closest, so the order must stay
		/// descending. Example: base 10 gives levels 20, 10, 5 and 2.5.
		/// </summary>
		private readonly float[] _zoomLevelMultipliers = { 2f, 1f, 0.5f, 0.25f };

		protected override void OnDisable()
		{
			base.OnDisable();
			// Gives the camera back the size it had before this view changed it.
			_camera.orthographicSize = _previousOrthographicSize;
		}

		/// <summary>
		/// Starts at the 0.5 level; for example base 10 starts at size 5, inside the 2.5..20 clamp.
		/// </summary>
		private void EnablePlayerControls()
		{
			_previousOrthographicSize = _camera.orthographicSize;
			_minOrthographicSize = _previousOrthographicSize * _zoomLevelMultipliers.Last();
			_maxOrthographicSize = _previousOrthographicSize * _zoomLevelMultipliers.First();
			_camera.orthographicSize = _previousOrthographicSize * 0.5f;
		}

		private void AddPlayerEvents()
		{
			ITacticalEvents events = TacticalGameMediator.Instance.EventManager.Get<ITacticalEvents>();
			events.OnStartGame += OnStartGame;
			events.OnEndTurn += OnEndTurn;
			
			// Drops hover state from an earlier session so it is not reset against stale squads.
			_hoveredSquads.Clear();
		}

		private void RemovePlayerEvents()
		{
			ITacticalEvents events = TacticalGameMediator.Instance.EventManager.Get<ITacticalEvents>();
			events.OnStartGame -= OnStartGame;
			events.OnEndTurn -= OnEndTurn;
		}

		private void OnStartGame(Vector2Int spawnAreaPosition)
		{
			// Jumps without animation or locking, unlike MoveCameraTo.
			TeleportCameraTo(HexHelper.GetTilePosition(spawnAreaPosition));
		}

		private void OnEndTurn(Player player)
		{
			// Any selection is cancelled when any player's turn ends.
			_selectionLogic?.Disable();
		}

		private List<ICreatureSquadModelForView>  _hoveredSquads = new List<ICreatureSquadModelForView>();

		private void UpdateSelection()
		{
			// Acting needs the local player's turn and a free InputLock; being interactable also
			// needs the pointer off UI. The selection state still runs when not interactable, so
			// its area stays drawn.
			bool canAct = TacticalGameMediator.Instance.CurrentPlayer == TacticalGameMediator.Instance.SelfPlayer && !InputLock.IsLock;
			bool interactable = canAct && !EventSystem.current.IsPointerOverGameObject();
			
			(HexContent content, Vector2Int gridPosition) = GetContent(GetCursorWorldPosition());
			var wasSelecting = _selectionLogic != null;
			var isSelf = content.Type == HexContent.ContentType.CreatureSquad && content.Player == TacticalGameMediator.Instance.SelfPlayer;
			var isSelected = _selectionLogic != null && _selectionLogic.IsSelected(content.Id);
			// Hovering an unselected own squad skips the state update, so that squad can be
			// hovered and clicked to replace the selection.
			if (canAct && wasSelecting && (!isSelf || isSelected))
			{
				_selectionLogic.Update(interactable);
				if (_selectionLogic == null)
				{
					// The state ended itself this frame, so hover handling waits for the next one.
					return;
				}
			}

			if (interactable)
			{
				bool isHovered = false;
				if (isSelf && !isSelected)
				{
					// wasSelecting lets hover run while a selection exists. A click selects only
					// when the group's first squad still has an action.
					HoverSquads(content.Id, wasSelecting);
					isHovered = true;
					if (_hoveredSquads.Count > 0 && _hoveredSquads[0].HasAction && ControlHandler.Instance.WasLeftClicked && ClickCooldown.TryClick(1))
					{
						HoverSquads(0, wasSelecting);
						SelectSquads(content.Id);
					}
				}

				if (!isHovered && _hoveredSquads.Count > 0)
				{
					HoverSquads(0, wasSelecting);
				}
			}
		}

		/// <summary>
		/// Each frame does exactly one of three things: apply scroll zoom, advance a snap
		/// animation, or count idle time toward a snap. Panning is then applied, and the position
		/// is clamped whenever the camera moved or the zoom changed.
		/// </summary>
		private void UpdateCamera()
		{
			bool hasChanges = false;
			float orthographicSize = _camera.orthographicSize;
			float scroll = Input.mouseScrollDelta.y;
			
			// Zoom input
			if (scroll != 0)
			{
				_isSnapping = false;
				_zoomIdleTimer = 0f;

				// Scroll is slowed near a level. Example: base 10, size 5.3 and level 5 give a
				// relative difference of 0.06, under 0.1, so the amount is halved; one step up
				// gives 4.8. Positive scroll shrinks the size, which zooms in.
				float amount = _zoomSpeed;
				float size = _camera.orthographicSize;
				bool isNearSnapPoint = false;
				foreach (float multiplier in _zoomLevelMultipliers)
				{
					float targetSize = _previousOrthographicSize * multiplier;

					// Skips levels too small to divide by.
					if (targetSize > 0.01f)
					{
						float relativeDiff = Mathf.Abs(size - targetSize) / targetSize;
						if (relativeDiff < _snapThreshold)
						{
							isNearSnapPoint = true;
							break;
						}
					}
				}

				if (isNearSnapPoint)
				{
					amount *= _slowZoomMultiplier;
				}

				float newSize = _camera.orthographicSize - scroll * amount;
				_camera.orthographicSize = Mathf.Clamp(newSize, _minOrthographicSize, _maxOrthographicSize);
			}
			// Snapping animation
			else if (_isSnapping)
			{
				// Moves at a constant rate and ends exactly on the target level.
				_camera.orthographicSize = Mathf.MoveTowards(
					_camera.orthographicSize,
					_snapTargetSize,
					_snapSpeed * Time.deltaTime
				);

				if (Mathf.Approximately(_camera.orthographicSize, _snapTargetSize))
				{
					_camera.orthographicSize = _snapTargetSize;
					_isSnapping = false;
				}
			}
			// Idle state checking
			else
			{
				// After the idle delay the nearest level is found, and a snap starts only when the
				// relative difference is at least the threshold. Example: size 6 is 0.2 from level
				// 5, so it snaps; size 5.3 is 0.06 away, so it stays and the timer keeps running.
				_zoomIdleTimer += Time.deltaTime;
				if (_zoomIdleTimer >= _zoomSnapDelay)
				{
					float currentSize = _camera.orthographicSize;
					float closestTarget = currentSize;
					float minDistance = float.MaxValue;

					// Find the closest zoom level
					foreach (float multiplier in _zoomLevelMultipliers)
					{
						float target = _previousOrthographicSize * multiplier;
						float distance = Mathf.Abs(currentSize - target);

						if (distance < minDistance)
						{
							minDistance = distance;
							closestTarget = target;
						}
					}

					// Validate if we should initiate a snap
					if (closestTarget > 0.01f && !Mathf.Approximately(currentSize, closestTarget))
					{
						float relativeDiff = Mathf.Abs(currentSize - closestTarget) / closestTarget;
						if (relativeDiff >= _snapThreshold)
						{
							_snapTargetSize = closestTarget;
							_isSnapping = true;
							_zoomIdleTimer = 0f;
						}
					}
					else
					{
						_zoomIdleTimer = 0f;
					}
				}
			}

			hasChanges = !Mathf.Approximately(orthographicSize, _camera.orthographicSize);

			// Move input
			var direction = Vector2.zero;
			// Keys or a cursor within 3 pixels of a screen edge pan the camera; right wins over
			// left and up over down.
			float edgeScrollingThreshold = 3;
			Vector2 mousePosition = Input.mousePosition;
			if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow) || mousePosition.x >= Screen.width - edgeScrollingThreshold)
			{
				direction.x = 1;
			}
			else if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow) || mousePosition.x <= edgeScrollingThreshold)
			{
				direction.x = -1;
			}

			if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow) || mousePosition.y >= Screen.height - edgeScrollingThreshold)
			{
				direction.y = 1;
			}
			else if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow) || mousePosition.y <= edgeScrollingThreshold)
			{
				direction.y = -1;
			}
			
			if (direction.sqrMagnitude > 0| hasChanges)
			{
				Vector3 position = _camera.transform.position;
				if (direction.sqrMagnitude > 0)
				{
					// The direction is normalised, so diagonal panning is as fast as straight
					// panning.
					position += (Vector3)direction.normalized * Time.deltaTime * Preferences.MapScrollingSpeed;	
				}
				// The camera centre is kept inside the map's world rectangle.
				Rect bounds = HexHelper.GetMapWorldBounds(_map.Model.Width, _map.Model.Height);
				position.x = Mathf.Clamp(position.x, bounds.xMin, bounds.xMax);
				position.y = Mathf.Clamp(position.y, bounds.yMin, bounds.yMax);
				_camera.transform.position = position;
			}
		}

		private Vector3 GetCursorWorldPosition()
		{
			Vector3 position = _camera.ScreenToWorldPoint(Input.mousePosition);
			// Flattened onto the map plane so it can be converted to a hex tile.
			position.z = 0;
			return position;
		}

		/// <summary>
		/// A hovered banner takes priority over the tile under the cursor. It yields the banner's
		/// group key and that squad's model position, and the model for the key must exist.
		/// </summary>
		private (HexContent, Vector2Int) GetContent(Vector3 cursorWorldPosition)
		{
			foreach (var kvp in _baners)
			{
				if (kvp.Value.IsHovered())
				{
					HexCreatureSquadModel creatureSquad = _map.Model.GetEntity(kvp.Key) as HexCreatureSquadModel;
					return (new HexContent(HexContent.ContentType.CreatureSquad, kvp.Key, creatureSquad.Player), creatureSquad.Position);
				}
			}
			
			Vector2Int position = HexHelper.GetHexPosition(cursorWorldPosition);
			return (TacticalGameMediator.Instance.GetContent(position), position);
		}
		
		/// <summary>
		/// Applies the state to each squad's view and, for ids that are banner keys, to the group's
		/// banner.
		/// </summary>
		private void SetSelectionState(IEnumerable<ICreatureSquadModelForView> squads, SquadSelectionState state)
		{
			foreach (ICreatureSquadModelForView squad in squads)
			{
				if (_entities.TryGetValue(squad.Id, out HexEntityView view) && view is HexCreatureSquadView creatureView)
				{
					creatureView.SetSelectionState(state);
				}

				if (_baners.TryGetValue(squad.Id, out HexBanerView bannerView))
				{
					bannerView.SetSelectionState(state);
				}
			}
		}

		/// Camera movement
		public void TeleportCameraTo(Vector3 worldPosition)
		{
			// Keeps the camera's own z so the view plane does not change.
			_camera.transform.position = new Vector3(worldPosition.x, worldPosition.y, _camera.transform.position.z);
		}
		
		/// <summary>
		/// Move camera to target position.
		/// Locks InputLock and Locker until callback is invoked.
		/// </summary>
		public void MoveCameraTo(Vector3 worldPosition, Action callback = null)
		{
			InputLock.Lock(LOCK);
			_locker.Lock(LOCK);
			Vector3 position = new Vector3(worldPosition.x, worldPosition.y, _camera.transform.position.z);
			// Duration is distance divided by the scrolling speed, so a pan moves as fast as
			// keyboard scrolling. Example: 20 units at speed 10 take 2 seconds.
			float time = (position - _camera.transform.position).magnitude / Preferences.MapScrollingSpeed;
			_camera.transform.DOMove(position, time).OnComplete(() =>
			{
				// Both locks are released before the callback, so the callback may take them
				// again.
				_locker.Unlock(LOCK);
				InputLock.Unlock(LOCK);
				callback?.Invoke();
			});
		}
		
		/// <summary>
		/// Highlight the area occupied by the hovered squad.
		/// </summary>
		public void HoverSquads(ulong id, bool ignoreSelectionLogic = false)
		{
			// While a selection exists, hover changes only when the caller asks to ignore it.
			if (_selectionLogic != null && !ignoreSelectionLogic)
			{
				return;
			}
			
			if (_hoveredSquads.Count > 0)
			{
				SetSelectionState(_hoveredSquads, SquadSelectionState.None);
				_hoveredSquads.Clear();
			}
			
			if (id != 0)
			{
				// GetAllSquads must return at least one squad; only a group whose first squad can
				// act gets highlighted.
				TacticalGameMediator.Instance.GetAllSquads(id, _hoveredSquads);
				if (_hoveredSquads[0].HasAction)
				{
					SetSelectionState(_hoveredSquads, SquadSelectionState.Hovered);
					OnCreatureSquadHovered?.Invoke(_hoveredSquads[0].Id);
					return;
				}
			}
			
			OnCreatureSquadHovered?.Invoke(0);
		}
		
		/// <summary>
		/// Try move to target position if camera doesnt see this position. Highlight area occupied by selected squad.
		/// </summary>
		public void SelectSquads(ulong id)
		{
			// Pans to the banner first, even when the group is already selected.
			if (_baners.TryGetValue(id, out HexBanerView bannerView))
			{
				Vector3 position = bannerView.transform.position;
				if (!CameraHelper.IsVisible(position, _camera))
				{
					MoveCameraTo(position);
				}
			}
			
			// Reselecting a member of the current group keeps the existing state and its
			// placements.
			if (_selectionLogic != null && _selectionLogic.IsSelected(id))
			{
				return;
			}
			
			// The old state is disabled first, which reports 0, and then the new group's id is
			// reported.
			_selectionLogic?.Disable();
			
			_selectionLogic = new SelectAndAutoPlaceSquadsLogic(this, id);
			OnCreatureSquadSelected?.Invoke(id);
		}
	}
}
