/*
 * Draws the whole map's terrain and roads into one mesh and keeps each tile's terrain type for
 * lookups. Initialize must run first and creates the mesh and renderer only once; UpdateTiles
 * rebuilds the mesh and terrain array, and Clear empties both until the next update.
 */
using UnityEngine;

namespace SOLNEVO
{
    public class HexTerrainView : MonoBehaviour
    {
        private HexMap _map;
        private HexTerrain[] _terrains;
        private Mesh _mesh;
        private MeshRenderer _renderer;

        public Bounds Bounds => _renderer.bounds;

        public void Initialize(HexMap map) {
            _map = map;
            if (_mesh == null) {
                _mesh = new Mesh { name = nameof(HexTerrainView) };
                gameObject.AddComponent<MeshFilter>().sharedMesh = _mesh;
                _renderer = gameObject.AddComponent<MeshRenderer>();
            }
            _renderer.sharedMaterial = HexMaterials.Instance.TileMaterial;
        }

        public void UpdateTiles() {
            HexMapModel model = _map.Model;
            _terrains = new HexTerrain[model.Width * model.Height];
            using SpriteHelper tiles = new SpriteHelper();
            using SpriteHelper roads = new SpriteHelper();
            // Rows are added from the top row down; terrain is stored row-major, so tile (2, 1) on
            // a 5-wide map is at index 1 * 5 + 2 = 7.
            for (int y = model.Height - 1; y >= 0; y--) {
                for (int x = 0; x < model.Width; x++) {
                    Vector2Int position = new Vector2Int(x, y);
                    HexTile tile = HexDatabase.Instance.GetTile(model.GetTerrainTile(position));
                    // Tiles without a database entry get no sprite, no roads and the default
                    // terrain.
                    if (tile == null) continue;
                    _terrains[y * model.Width + x] = tile.Terrain;
                    Vector3 worldPosition = HexHelper.GetTilePosition(position);
                    tiles.Add(worldPosition, tile.Sprite);
                    if (!model.HasRoad(position)) continue;
                    (byte type, byte variation) = model.GetRoad(position);
                    HexRoad road = HexDatabase.Instance.GetRoad(type);
                    // A road piece is added per direction whose in-bounds neighbour also has a
                    // road; direction i is passed as bit 1 << i, so i = 2 gives 4.
                    for (int i = 0; i < HexHelper.AXIAL_DIRECTIONS.Length; i++) {
                        Vector2Int neighbour = HexHelper.AxialToOdd(HexHelper.OddToAxial(position) + HexHelper.AXIAL_DIRECTIONS[i]);
                        if (model.IsInBounds(neighbour) && model.HasRoad(neighbour)) {
                            Sprite sprite = road.GetSprite((HexDirection)(1 << i), variation, tile.Terrain);
                            if (sprite != null) roads.Add(worldPosition, sprite);
                        }
                    }
                }
            }
            // Roads are appended after all tiles so they follow them in the mesh.
            tiles.Combine(roads);
            tiles.FillMesh(_mesh);
        }

        public HexTerrain GetTerrain(Vector2Int position) {
            return _terrains[position.y * _map.Model.Width + position.x];
        }

        public void Clear() {
            _mesh.Clear();
            _terrains = null;
        }
    }
}
