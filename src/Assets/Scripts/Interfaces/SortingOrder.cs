/*
 * Render sorting-order constants; higher values draw above lower ones, so CURSOR sits above
 * FOG_OF_WAR.
 */
namespace SOLNEVO
{
	public static class SortingOrder
	{
		public const int ENTITY = 5;
		public const int PROJECTILE = 15;
		public const int PATH = 30;
		public const int BANER = 40;
		public const int FOG_OF_WAR = 50;
		public const int CURSOR = 100;
	}
}
