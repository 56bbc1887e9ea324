/*
 * Holds saved game state: day, current player, strategic map data, optional tactical map data and
 * per-hero squads. Tactical data exists only from StartBattle until EndBattle or Initialize. While
 * it exists, IsEmpty and GetContent read it instead of the strategic map. MapData keeps flat
 * per-cell masks for obstacles, fog of war and movement cost, indexed y * Width + x. The Refresh
 * methods rebuild these masks from the map model.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SOLNEVO
{
	[System.Serializable]
	public class Savefile
	{
		public int Day
		{
			get => _day;
			set => _day = value;
		}
		
		public Player Player
		{
			get => _player;
			set => _player = value;
		}
		
		public MapData StrategicMap => _strategicMap;
		public MapData TacticalMap => _tacticalMap;
		public bool IsStrategicMap => _tacticalMap == null;
		
		
		/// <summary>
		/// The interaction mask is refreshed before the obstacle mask is built, because the
		/// obstacle pass reads it.
		/// </summary>
		public Savefile( HexMap strategicMap )
		{
			strategicMap.Model.RefreshInteractionMask();
			
			_strategicMap = new MapData( strategicMap, false );
			_strategicMap.RefreshObstacleMask();
			_strategicMap.RefreshMovementCostMask();
		}
		
		/// <summary>
		/// Built on first request from the hero's starting creatures: one full-health squad per
		/// entry, with the count clamped to SoldiersPerUnit. A starting count of 30 with a limit of
		/// 20 gives a squad of 20. Later calls return the stored instance.
		/// </summary>
		public HeroData GetHeroData( HexHeroModel hero )
		{
			if (!_heroesData.TryGetValue( hero.Id, out HeroData data ))
			{
				data = new HeroData
				{
					Squads = hero.StartingCreatures.Select( c => new HexCreatureSquadModel(
						c.Creature.Uid,
						0,
						Vector2Int.zero,
						hero.Player,
						Mathf.Min(c.Count, c.Creature.SoldiersPerUnit),
						c.Creature.Health
					) ).ToList()
				};
				_heroesData[hero.Id] = data;
			}

			return data;
		}
		
		/// <summary>
		/// Goes through GetHeroData, so a hero with no saved data first gets its starting squads.
		/// The new squad, clamped the same way, is appended after them.
		/// </summary>
		public void AddHeroSquads( HexHeroModel hero, HexCreature creature, int count )
		{
			GetHeroData( hero ).Squads.Add( new HexCreatureSquadModel(
				creature.Uid,
				0,
				Vector2Int.zero,
				hero.Player,
				Mathf.Min(count, creature.SoldiersPerUnit),
				creature.Health
			) );
		}
		
		/// <summary>
		/// Replaces any earlier tactical data. Passing true applies the tactical obstacle and
		/// movement-cost rules.
		/// </summary>
		public void StartBattle( HexMap tacticalMap )
		{
			tacticalMap.Model.RefreshInteractionMask();

			_tacticalMap = new MapData( tacticalMap, true );
			_tacticalMap.RefreshObstacleMask();
			_tacticalMap.RefreshMovementCostMask();
		}
		
		public void EndBattle()
		{
			_tacticalMap = null;
		}
		
		public void Initialize()
		{
			_strategicMap.Map.RefreshInteractionMask();
			_strategicMap.RefreshObstacleMask();
			_strategicMap.RefreshMovementCostMask();
			
			_tacticalMap = null;
		}
		
		public bool IsEmpty( Vector2Int position )
		{
			if (_tacticalMap == null)
			{
				return _strategicMap.IsEmpty( position );
			}
			
			return _tacticalMap.IsEmpty( position );
		}
		
		public HexContent GetContent( Vector2Int position )
		{
			if (_tacticalMap == null)
			{
				return _strategicMap.GetContent( position );
			}
			
			return _tacticalMap.GetContent( position );
		}
		
		
		[SerializeField] private MapData _strategicMap = null;
		[SerializeField] private MapData _tacticalMap = null;
		[SerializeField] private int _day = 0;
		[SerializeField] private Player _player = Player.Unknown;
		[SerializeField] private SerializableDictionary<ulong, HeroData> _heroesData = new SerializableDictionary<ulong, HeroData>();
		
		
		[System.Serializable]
		public class MapData
		{
			public HexMapModel Map => _map;
			public bool[] ObstacleMask => _obstacleMask;
			public bool[] FogOfWarMask => _fogOfWarMask;
			public byte[] MovementCostMask => _movementCostMask;
			
			/// <summary>
			/// The strategic flag is the inverse of ignoreInteractionMask, so one argument picks
			/// both the obstacle rule and the cost set. Until the masks are refreshed, every cell
			/// is unblocked, hidden and zero cost.
			/// </summary>
			public MapData( HexMap map, bool ignoreInteractionMask )
			{
				_map = map.Model;
				_ignoreInteractionMask = ignoreInteractionMask;
				_isStrategic = !ignoreInteractionMask;
				_obstacleMask = new bool[map.Size.x * map.Size.y];
				_fogOfWarMask = new bool[_obstacleMask.Length];
				_movementCostMask = new byte[_obstacleMask.Length];
			}
			
			
			public void RefreshObstacleMask()
			{
				// Tactical rule: any nonzero interaction mask blocks the cell. Strategic rule:
				// only Blocked and BlockVisitable object masks block. Under both rules, a cell
				// with terrain tile 0 blocks.
				if (_ignoreInteractionMask)
				{
					for (int x = 0, c = _map.Width * _map.Height; x < c; x++)
					{
						_obstacleMask[x] = _map.GetTerrainTile( x ) == 0 || _map.GetInteractionMask( x ) > 0;
					}
				}
				else
				{
					for (int x = 0, c = _map.Width * _map.Height; x < c; x++)
					{
						HexObjectMask objectMask = HexObjectMaskHelper.GetType( _map.GetInteractionMask( x ) );
						_obstacleMask[x] = _map.GetTerrainTile( x ) == 0
							|| objectMask == HexObjectMask.Blocked
							|| objectMask == HexObjectMask.BlockVisitable;
					}
				}
				
				// The pass above has already rewritten every cell, so a unit that moved no longer
				// blocks its old cell. Each creature, hero and squad then blocks its current cell.
				foreach (HexEntityModel model in Enumerable.Empty<HexEntityModel>()
					.Union( _map.GetEnumerable<HexCreatureModel>() )
					.Union( _map.GetEnumerable<HexHeroModel>() )
					.Union( _map.GetEnumerable<HexCreatureSquadModel>() )
				)
				{
					Vector2Int position = model.Position;
					_obstacleMask[position.y * _map.Width + position.x] = true;
				}
			}
			/// <summary>
			/// Marks one cell as seen; GetContent and IsVisible treat unseen cells as hidden.
			/// </summary>
			public void RevealFogOfWar( Vector2Int position )
			{
				_fogOfWarMask[position.y * _map.Width + position.x] = true;
			}
			
			/// <summary>
			/// A cell with no terrain costs byte.MaxValue, and a road overrides the terrain cost.
			/// If the database has no tile for the uid, the cell keeps its earlier value, which is
			/// zero on a fresh mask.
			/// </summary>
			public void RefreshMovementCostMask()
			{
				for (int x = 0, c = _map.Width * _map.Height; x < c; x++)
				{
					ulong tileUid = _map.GetTerrainTile( x );

					if (tileUid != 0)
					{
						(byte roadType, byte _) = _map.GetRoad( x );

						if (roadType > 0)
						{
							HexRoad road = HexDatabase.Instance.GetRoad( roadType );
							_movementCostMask[x] = _isStrategic ? road.StrategicMovementCost : road.TacticalMovementCost;
						}
						else
						{
							HexTile tile = HexDatabase.Instance.GetTile( tileUid );
							
							if (tile != null)
							{
								HexTerrain terrain = tile.Terrain;
								_movementCostMask[x] = _isStrategic ? terrain.StrategicMovementCost : terrain.TacticalMovementCost;
							}
						}
					}
					else
					{
						_movementCostMask[x] = byte.MaxValue;
					}
				}
			}
			
			
			/// <summary>
			/// Out-of-bounds cells count as occupied. Otherwise the obstacle mask decides, so units
			/// block as well.
			/// </summary>
			public bool IsEmpty( Vector2Int position )
			{
				if (!_map.IsInBounds( position ))
				{
					return false;
				}
				
				return !_obstacleMask[position.y * _map.Width + position.x];
			}
			
			/// <summary>
			/// Checks in order: out of bounds gives Obstacle, and unseen gives Hidden. Next comes
			/// the first creature, squad or interactable object at the cell in model order, then a
			/// hero, then the obstacle mask; otherwise the cell is Empty. A non-interactable object
			/// is skipped, so its cell falls through to the mask check.
			/// </summary>
			public HexContent GetContent( Vector2Int position )
			{
				if (!_map.IsInBounds( position ))
				{
					return new HexContent( HexContent.ContentType.Obstacle );
				}

				if (!_fogOfWarMask[position.y * _map.Width + position.x])
				{
					return new HexContent( HexContent.ContentType.Hidden );
				}

				foreach (HexEntityModel model in _map.GetEnumerable())
				{
					if (model is HexCreatureModel creatureModel)
					{
						if (creatureModel.Position != position)
						{
							continue;
						}

						// Creature content carries no player, so it reports Player.Unknown.
						return new HexContent( HexContent.ContentType.Creature, creatureModel.Id );
					}
					else if (model is HexCreatureSquadModel squadModel)
					{
						if (squadModel.Position != position)
						{
							continue;
						}
						
						return new HexContent( HexContent.ContentType.CreatureSquad, squadModel.Id, squadModel.Player );
					}
					else if (model is HexObjectModel objectModel)
					{
						if (objectModel.Position != position)
						{
							continue;
						}

						if (objectModel.IsInteractable)
						{
							return new HexContent( HexContent.ContentType.Interactable, objectModel.Id );
						}
					}
				}

				foreach (HexHeroModel hero in _map.GetEnumerable<HexHeroModel>())
				{
					if (hero.Position != position)
					{
						continue;
					}
					
					return new HexContent( HexContent.ContentType.Hero, hero.Id, hero.Player );
				}

				if (_obstacleMask[position.y * _map.Width + position.x])
				{
					return new HexContent( HexContent.ContentType.Obstacle );
				}
				
				return new HexContent( HexContent.ContentType.Empty );
			}
			
			/// <summary>
			/// True only for in-bounds cells that the fog mask has revealed.
			/// </summary>
			public bool IsVisible( Vector2Int position )
			{
				if (!_map.IsInBounds( position ))
				{
					return false;
				}

				if (!_fogOfWarMask[position.y * _map.Width + position.x])
				{
					return false;
				}

				return true;
			}


			[SerializeField] private HexMapModel _map;
			[SerializeField] private bool _ignoreInteractionMask;
			[SerializeField] private bool _isStrategic;
			[SerializeField] private bool[] _obstacleMask;
			[SerializeField] private bool[] _fogOfWarMask;
			[SerializeField] private byte[] _movementCostMask;
		}
		
		[System.Serializable]
		public class HeroData
		{
			public List<HexCreatureSquadModel> Squads { get => _squads; set => _squads = value; }


			[SerializeField] private List<HexCreatureSquadModel> _squads;
		}
	}
}
