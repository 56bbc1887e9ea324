/*
 * Player colours; Unknown is -1, so Red is 0 and Pink is 7.
 */
namespace SOLNEVO
{
	public enum Player
	{
		Unknown = -1,
		Red,
		Blue,
		Tan,
		Green,
		Orange,
		Purple,
		Teal,
		Pink,
	}
}
