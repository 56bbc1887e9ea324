/*
 * Describes one map cell's occupant: its kind, an entity id and an owner. The shorter constructors
 * default id to 0 and player to Player.Unknown.
 */
namespace SOLNEVO
{
	/// <summary>
	/// Структура содержимого в ячейке
	/// </summary>
	public struct HexContent
	{
		public ContentType Type;
		public ulong Id;
		public Player Player;

		public HexContent( ContentType type )
		{
			Type = type;
			Id = 0;
			Player = Player.Unknown;
		}
		
		public HexContent( ContentType type, ulong id )
		{
			Type = type;
			Id = id;
			Player = Player.Unknown;
		}
		
		public HexContent( ContentType type, ulong id, Player player )
		{
			Type = type;
			Id = id;
			Player = player;
		}
		
		public enum ContentType
		{
			Empty,
			Obstacle,
			Hero,
			Creature,
			CreatureSquad,
			Interactable,
			/// <summary>
			/// Returned for in-bounds cells that are not yet revealed.
			/// </summary>
			Hidden
		}
	}
}
