/*
 * Converts between hex tile coordinates and local positions, and supplies tile geometry, hex
 * distance, area and uid helpers. Tiles are addressed in odd-row offset coordinates, with x as
 * column and y as row. Positions pass through axial coordinates, a 2x2 matrix and a scale of half
 * the tile height. The reverse path runs through fractional cube coordinates and cube rounding.
 * Sizes are written in pixels and divided by 100 pixels per unit, and one shared System.Random
 * feeds uid generation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace SOLNEVO
{
    public static class HexHelper
    {
        private static float PIXELS_PER_UNIT = 100;

        /// <summary>
        /// With 100 pixels per unit, tiles are 0.9 by 0.72 units, the pointed tips are 0.14 units
        /// tall and HALF_SIZE is 0.36.
        /// </summary>
        private static Vector2 TIP_SIZE = new Vector2(0, 14) / PIXELS_PER_UNIT;
        private static Vector2 TILE_SIZE = new Vector2(90, 72) / PIXELS_PER_UNIT;
        private static float HALF_SIZE = TILE_SIZE.y / 2f;

        private static Matrix2x2 AXIAL_HEX_TO_WORLD = new Matrix2x2(2.5f, 1.25f, 0f, 1.61111f);
        /// <summary>
        /// The inverse matrix lets GetHexPosition undo GetTilePosition.
        /// </summary>
        private static Matrix2x2 AXIAL_WORLD_TO_HEX = AXIAL_HEX_TO_WORLD.Inverse();

        /// <summary>
        /// The six axial steps to adjacent tiles, each one cube step away. Their order follows this
        /// array.
        /// </summary>
        public static Vector2Int[] AXIAL_DIRECTIONS = { new Vector2Int(0, -1), new Vector2Int(1, -1), new Vector2Int(1, 0), new Vector2Int(0, 1), new Vector2Int(-1, 1), new Vector2Int(-1, 0) };

        public static Vector2Int INVALID_POSITION = new Vector2Int(-1, -1);

        /// <summary>
        /// Pointy-top hex corners in clockwise order from the top point. For example, the second
        /// corner is (0.45, 0.22), which is half the width and half the height less the tip.
        /// </summary>
        public static Vector3[] TILE_CORNERS = new Vector3[]
        {
            new Vector3(0, TILE_SIZE.y / 2f),
            new Vector3(TILE_SIZE.x / 2f, TILE_SIZE.y / 2f - TIP_SIZE.y),
            new Vector3(TILE_SIZE.x / 2f, -TILE_SIZE.y / 2f + TIP_SIZE.y),
            new Vector3(0, -TILE_SIZE.y / 2f ),
            new Vector3(-TILE_SIZE.x / 2f, -TILE_SIZE.y / 2f + TIP_SIZE.y),
            new Vector3(-TILE_SIZE.x / 2f, TILE_SIZE.y / 2f - TIP_SIZE.y),
        };

        private static System.Random _random = new System.Random();

        public static Vector3 GetTilePosition(Vector2Int odd)
        {
            // Maps odd coordinates to axial, multiplies by the matrix and then scales by
            // HALF_SIZE.
            return AXIAL_HEX_TO_WORLD * (Vector2)OddToAxial(odd) * HALF_SIZE;
        }

        public static Vector3 GetTilePosition(Vector2Int odd, Vector2 offset)
        {
            // The offset is measured in tile sizes, so (0.5, 0) moves 0.45 units to the right.
            return GetTilePosition(odd) + (Vector3)(offset * TILE_SIZE);
        }

        /// <summary>
        /// Returns seven points because the last one repeats the first, which closes the outline.
        /// </summary>
        public static Vector3[] GetTileCorners(Vector3 position, float scale = 1)
        {
            Vector3[] corners = new Vector3[7];

            for (int i = 0; i < 6; i++)
                corners[i] = position + TILE_CORNERS[i] * scale;

            corners[6] = corners[0];

            return corners;
        }

        /// <summary>
        /// Takes the centres of the four corner tiles, finds their extremes, and pads by half a
        /// tile width on each side and half a tile height above and below. Returns Rect.zero when
        /// either size is zero or less.
        /// </summary>
        public static Rect GetMapWorldBounds(int mapWidth, int mapHeight)
        {
            if (mapWidth <= 0 || mapHeight <= 0)
                return Rect.zero;
            
            Vector2 centerBottom = GetTilePosition(new Vector2Int(0, 0));
            Vector2 centerTop = GetTilePosition(new Vector2Int(mapWidth - 1, mapHeight - 1));
            Vector2 leftCenter = GetTilePosition(new Vector2Int(0, mapHeight - 1));
            Vector2 rightCenter = GetTilePosition(new Vector2Int(mapWidth - 1, 0));

            float left = Mathf.Min(centerBottom.x, leftCenter.x);
            float right = Mathf.Max(rightCenter.x, centerTop.x);
            float bottom = Mathf.Min(centerBottom.y, rightCenter.y);
            float top = Mathf.Max(leftCenter.y, centerTop.y);

            float padding = TILE_SIZE.x * 0.5f;
            float height = TILE_SIZE.y * 0.5f;

            return new Rect(left - padding, bottom - height, right - left + 2 * padding, top - bottom + 2 * height);
        }

        public static Vector2Int GetHexPosition(Vector3 localPosition)
        {
            // Undoes the scale and the matrix to get fractional axial coordinates, then rounds in
            // cube space so the point lands on the nearest hex rather than a rounded grid cell.
            Vector2 axialPosition = AXIAL_WORLD_TO_HEX * (Vector2)localPosition / HALF_SIZE;
            axialPosition = CubeToAxial(RoundCube(AxialToCube(axialPosition)));
            
            return AxialToOdd(new Vector2Int(Mathf.RoundToInt(axialPosition.x), Mathf.RoundToInt(axialPosition.y)));
        }

        public static Vector2 GetOffset(Vector3 tilePosition, Vector3 localPosition)
        {
            // Snaps to the pixel grid of 0.01 units first. For example, x of 0.4537 becomes 0.45,
            // which gives an x offset of 0.5 from a tile at 0.
            localPosition.x = Mathf.Round(localPosition.x * PIXELS_PER_UNIT) / PIXELS_PER_UNIT;
            localPosition.y = Mathf.Round(localPosition.y * PIXELS_PER_UNIT) / PIXELS_PER_UNIT;

            return (Vector2)(localPosition - tilePosition) / TILE_SIZE;
        }

        #region Convertation

        /// <summary>
        /// Cube coordinates add the third axis z = -x - y, so the three parts always sum to zero.
        /// </summary>
        public static Vector3 AxialToCube(Vector2 axial) => new Vector3(axial.x, axial.y, -axial.x - axial.y);
        public static Vector3Int AxialToCube(Vector2Int axial) => new Vector3Int(axial.x, axial.y, -axial.x - axial.y);
        public static Vector2Int CubeToAxial(Vector3Int cube) => new Vector2Int(cube.x, cube.y);
        public static Vector2Int CubeToOdd(Vector3Int cube) => AxialToOdd(new Vector2Int(cube.x, cube.y));
        /// <summary>
        /// Odd rows are shifted right. For example, axial (2, 3) becomes odd (3, 3). The numerator
        /// is always even, so the division is exact, including for negative rows.
        /// </summary>
        public static Vector2Int AxialToOdd(Vector2Int axial) => new Vector2Int(axial.x + (axial.y - (axial.y & 1)) / 2, axial.y);
        public static Vector2Int OddToAxial(Vector2Int odd) => new Vector2Int(odd.x - (odd.y - (odd.y & 1)) / 2, odd.y);
        public static Vector3Int OddToCube(Vector2Int odd) => AxialToCube(OddToAxial(odd));

        #endregion

        /// <summary>
        /// Gives the cube distance with z written as -x - y. For example, from (0, 0) to (2, -1)
        /// the differences are (-2, 1), so (2 + 1 + 1) / 2 = 2.
        /// </summary>
        public static int AxialDistance(Vector2Int axialStart, Vector2Int axialEnd)
        {
            axialStart.x -= axialEnd.x;
            axialStart.y -= axialEnd.y;

            return (Mathf.Abs(axialStart.x) + Mathf.Abs(axialStart.x + axialStart.y) + Mathf.Abs(axialStart.y)) / 2;
        }

        /// <summary>
        /// Rounds each part, then rebuilds the part with the largest rounding error from the other
        /// two, which keeps the sum at zero. For example, (0.4, 0.4, -0.8) rounds to (0, 0, -1)
        /// with errors (0.4, 0.4, 0.2). The x test fails on the tie, so y becomes 1, giving (0, 1,
        /// -1).
        /// </summary>
        private static Vector3Int RoundCube(Vector3 cube)
        {
            Vector3Int result = new Vector3Int(Mathf.RoundToInt(cube.x), Mathf.RoundToInt(cube.y), Mathf.RoundToInt(cube.z));
            Vector3 diff = new Vector3(Mathf.Abs(cube.x - result.x), Mathf.Abs(cube.y - result.y), Mathf.Abs(cube.z - result.z));

            if (diff.x > diff.y && diff.x > diff.z)
                result.x = -result.y - result.z;
            else if (diff.y > diff.z)
                result.y = -result.x - result.z;
            else
                result.z = -result.x - result.y;

            return result;
        }

        public static ulong GenerateUID()
        {
            // Random.Next never returns a negative value, so bits 31 and 63 are always clear. A
            // result of 0 is possible.
            return (ulong)_random.Next() | ((ulong)_random.Next() << 32);
        }

        public static bool IsUidUnique(ulong uid, HexUniqueScriptableObject[] objects)
        {
            // Zero is never treated as unique.
            if (uid == 0)
                return false;

            // Allows one match, so an array that contains the uid's own owner still passes.
            return objects.Count(o => o.Uid == uid) < 2;
        }

        /// <summary>
        /// Returns every tile within the cube radius, including the centre, which is 3r(r+1)+1
        /// tiles: 7 for radius 1. Radius 0 or less gives an empty list. Results are not clipped to
        /// any map, so they can be negative.
        /// </summary>
        public static List<Vector2Int> GetNeighbourList(Vector2Int center, int radius)
        {
            List<Vector2Int> result = new List<Vector2Int>();

            if (radius == 0)
                return result;

            Vector3Int cube = OddToCube(center);

            for (int x = -radius; x <= radius; x++)
            {
                for (int y = -radius; y <= radius; y++)
                {
                    for (int z = -radius; z <= radius; z++)
                    {
                        if (x + y + z == 0)
                            result.Add(CubeToOdd(cube + new Vector3Int(x, y, z)));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the centres of tiles (0,0), (w-1,0), (0,h-1) and (w-1,h-1) in that order, or
        /// null when either size is zero or less.
        /// </summary>
        public static Vector3[] GetMapCornerPositions(int mapWidth, int mapHeight)
        {
            if (mapWidth <= 0 ||  mapHeight <= 0)
                return null;
            
            Vector3 min = GetTilePosition(new Vector2Int(0, 0));
            Vector3 maxSide = GetTilePosition(new Vector2Int(mapWidth - 1, 0));
            Vector3 maxF = GetTilePosition(new Vector2Int(0, mapHeight - 1));
            Vector3 max = GetTilePosition(new Vector2Int(mapWidth - 1, mapHeight - 1));

            return new Vector3[] { min, maxSide, maxF, max };
        }
    }
}
