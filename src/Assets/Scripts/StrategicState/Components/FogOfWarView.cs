/*
 * Draws fog over the hex map as one generated mesh, rebuilt each time the strategic events report
 * a new visibility mask. AddEvents runs Initialize before subscribing, so the renderer, material
 * copy and mesh exist before the first update writes to them. Hidden tiles get the full fog
 * sprite. Visible tiles get one edge sprite for each hidden neighbour, so fog borders show on the
 * visible side. SpriteHelper collects these quads and fills the mesh at the end of the update.
 */
using UnityEngine;

namespace SOLNEVO.Strategic
{
    public class FogOfWarView : MonoBehaviour, IEventReceiver
    {
        /// <summary>
        /// Property ID is looked up once and shared by every instance.
        /// </summary>
        private static int _mainTexPropertyId = Shader.PropertyToID("_MainTex");

        [SerializeField] private Material _fogMaterial;

        private Renderer _renderer;
        private MeshFilter _meshFilter;
        private Mesh _mesh;
        private Material _material;

        void IEventReceiver.AddEvents()
        {
            Initialize();
            StrategicGameMediator.Instance.EventManager.Get<IStrategicEvents>().OnUpdateFogOfWar += OnUpdateFogOfWar;
        }

        void IEventReceiver.RemoveEvents()
        {
            StrategicGameMediator.Instance.EventManager.Get<IStrategicEvents>().OnUpdateFogOfWar -= OnUpdateFogOfWar;
        }

        private void OnUpdateFogOfWar(bool[] mask, Vector2Int size)
        {
            var spriteHelper = new SpriteHelper();
            var hexMask = HexDatabase.Instance.Mask;
            var fogSprite = hexMask.GetBigGroundSprite();

            for (int x = 0; x < size.x; x++)
            {
                for (int y = 0; y < size.y; y++)
                {
                    var position = new Vector2Int(x, y);
                    var worldPosition = HexHelper.GetTilePosition(position);

                    // The mask is row-major. With size 10×8, tile (3,2) reads index 2*10+3 = 23.
                    // False means hidden.
                    if (!mask[y * size.x + x])
                    {
                        spriteHelper.Add(worldPosition, fogSprite);
                    }
                    else
                    {
                        for (int i = 0; i < 6; i++)
                        {
                            // The neighbour is found by converting the odd-offset position to
                            // axial, adding direction i, and converting back.
                            var aroundPosition = HexHelper.AxialToOdd(HexHelper.OddToAxial(position) + HexHelper.AXIAL_DIRECTIONS[i]);

                            // Neighbours outside the grid are skipped, so tiles at the map border
                            // get no edge sprite on that side.
                            if (aroundPosition.x >= 0 && aroundPosition.y >= 0 && aroundPosition.x < size.x && aroundPosition.y < size.y
                                && !mask[aroundPosition.y * size.x + aroundPosition.x])
                            {
                                // Direction index is turned into a single flag bit; i = 2 gives
                                // HexDirection value 4.
                                spriteHelper.Add(worldPosition, hexMask.GetSprite((HexDirection)(1 << i)));
                            }
                        }
                    }
                }
            }

            _material.SetTexture(_mainTexPropertyId, fogSprite.texture);
            spriteHelper.FillMesh(_mesh);
        }

        private void Initialize()
        {
            // The null check makes setup run only once, even if AddEvents is called again.
            if (_renderer == null)
            {
                // DontSave keeps the added components and the mesh out of saved scenes.
                hideFlags = HideFlags.DontSave | HideFlags.HideInInspector;
                // A material copy, so setting its texture leaves the shared _fogMaterial asset
                // unchanged.
                _material = Instantiate(_fogMaterial);
                _renderer = gameObject.AddComponent<MeshRenderer>();
                _renderer.hideFlags = HideFlags.DontSave | HideFlags.HideInInspector;
                _renderer.sharedMaterial = _material;
                _renderer.sortingOrder = SortingOrder.FOG_OF_WAR;
                _meshFilter = gameObject.AddComponent<MeshFilter>();
                _meshFilter.hideFlags = HideFlags.DontSave | HideFlags.HideInInspector;
                _mesh = new Mesh();
                _mesh.hideFlags = HideFlags.DontSave;
                _meshFilter.mesh = _mesh;
            }
        }
    }
}
