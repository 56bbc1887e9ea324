/*
 * Gathers sprite geometry into shared vertex, UV and index lists and writes them into one Mesh, so
 * many sprites can be drawn as a single mesh. Add appends one sprite placed at a position, Combine
 * appends another helper's data, and FillMesh uploads the result. The three lists come from
 * CollectionPool and go back to it on Dispose, so a disposed helper must not be used again. The
 * static helpers give cached sprite bounds and write a secondary UV channel onto sprites.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.Rendering;
using UnityEngine.U2D;

namespace SOLNEVO
{
    public class SpriteHelper : System.IDisposable
    {
        private List<Vector3> _positions = CollectionPool<List<Vector3>, Vector3>.Get();
        private List<Vector2> _uvs = CollectionPool<List<Vector2>, Vector2>.Get();
        private List<int> _indicies = CollectionPool<List<int>, int>.Get();

        public int IndexCount => _indicies.Count;

        /// <summary>
        /// Vertex positions are shifted by position. Triangle indices are offset by the vertices
        /// already stored, so they point at the new vertices: with 4 vertices present, sprite index
        /// 0 becomes 4.
        /// </summary>
        public void Add(Vector3 position, Sprite sprite) {
            Vector2[] tmpVertices = sprite.vertices;
            Vector2[] tmpUvs = sprite.uv;
            ushort[] tmpIndicies = sprite.triangles;

            int indexOffset = _positions.Count;
            for (int i = 0; i < tmpVertices.Length; i++) {
                Vector3 vertex = tmpVertices[i];
                _positions.Add(position + vertex);
                _uvs.Add(tmpUvs[i]);
            }
            for (int i = 0; i < tmpIndicies.Length; i++) {
                _indicies.Add(indexOffset + tmpIndicies[i]);
            }
        }

        public void Clear() {
            _positions.Clear();
            _uvs.Clear();
            _indicies.Clear();
        }

        /// <summary>
        /// Uses the same index offset as Add. The other helper's lists are only read, not changed.
        /// </summary>
        public void Combine(SpriteHelper helper) {
            int indexOffset = _positions.Count;
            _positions.AddRange(helper._positions);
            _uvs.AddRange(helper._uvs);
            _indicies.AddRange(helper._indicies.Select(i => indexOffset + i));
        }

        public void FillMesh(Mesh mesh) {
            mesh.Clear();
            // 16-bit indices stop at 65535, so the mesh switches to 32-bit indices at 65000
            // vertices.
            mesh.indexFormat = _positions.Count >= 65000 ? IndexFormat.UInt32 : IndexFormat.UInt16;
            mesh.SetVertices(_positions);
            mesh.SetUVs(0, _uvs);
            mesh.SetTriangles(_indicies, 0);
            mesh.RecalculateBounds();
        }

        /// <summary>
        /// Sprite-local bounds are moved by the transform's world position only; rotation and scale
        /// are not applied. A renderer without a sprite gets empty default bounds.
        /// </summary>
        public static Bounds GetBounds(SpriteRenderer renderer) {
            if (renderer.sprite == null) return default;
            Bounds bounds = GetBounds(renderer.sprite);
            bounds.center += renderer.transform.position;
            return bounds;
        }

        /// <summary>
        /// Sprites that already have TexCoord1 are left alone. Each vertex gets x = 0, y = its
        /// height scaled to 0..1 within the sprite bounds, and z, w = the bounds' width and height.
        /// Example: bounds from y -1 to 1 and a vertex at y 0 give y = 0.5.
        /// </summary>
        public static void FillSecondaryUV(Sprite sprite) {
            if (sprite.HasVertexAttribute(VertexAttribute.TexCoord1)) return;
            Vector2[] vertexPositions = sprite.vertices;
            Bounds spriteBounds = GetBounds(sprite);
            Vector4[] tiling = vertexPositions.Select(v =>
                new Vector4(
                    0,
                    Mathf.InverseLerp(spriteBounds.min.y, spriteBounds.max.y, v.y),
                    spriteBounds.size.x,
                    spriteBounds.size.y
                )).ToArray();
            sprite.SetVertexAttribute(VertexAttribute.TexCoord1, new Unity.Collections.NativeArray<Vector4>(tiling, Unity.Collections.Allocator.Temp));
        }

        /// <summary>
        /// Bounds are computed once per sprite and never removed from the cache. They start from an
        /// empty box at the origin, so the result always contains the origin.
        /// </summary>
        private static Dictionary<Sprite, Bounds> _spriteBounds = new Dictionary<Sprite, Bounds>();
        private static Bounds GetBounds(Sprite sprite) {
            if (!_spriteBounds.TryGetValue(sprite, out Bounds result)) {
                result = new Bounds();
                foreach (Vector2 vertex in sprite.vertices) {
                    result.Encapsulate(vertex);
                }
                _spriteBounds[sprite] = result;
            }
            return result;
        }

        /// <summary>
        /// Explicit interface implementation: Dispose is reached only through IDisposable, for
        /// example from a using statement.
        /// </summary>
        void System.IDisposable.Dispose() {
            CollectionPool<List<Vector3>, Vector3>.Release(_positions);
            CollectionPool<List<Vector2>, Vector2>.Release(_uvs);
            CollectionPool<List<int>, int>.Release(_indicies);
        }
    }
}
