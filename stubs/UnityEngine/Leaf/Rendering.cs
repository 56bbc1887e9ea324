// Stand-in for Unity's renderers and art assets (headless): nothing is drawn, every value set is kept.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, int> _ids = new();
        internal static readonly List<string> _names = new() { null };
        internal Shader() { }
        public static int PropertyToID(string name)
        {
            if (!_ids.TryGetValue(name, out int id)) { _ids[name] = id = _names.Count; _names.Add(name); }
            return id;
        }
    }

    public class Texture : Object
    {
        internal Texture() { }
        /// <summary>
        /// Every texture reports 100 by 100 pixels whatever it holds, unlike Unity, which gives the
        /// texture's real size.
        /// </summary>
        public int width { get; private set; } = 100;
        public int height { get; private set; } = 100;
    }

    public class Texture2D : Texture
    {
        internal Texture2D() { }
    }

    // A material property: a texture, by name.
    [Serializable]
    public class MaterialProperty
    {
        public string name;
        public Texture texture;
    }

    public class Material : Object
    {
        private List<MaterialProperty> properties = new();
        internal Material() { }

        public void SetTexture(int id, Texture value)
        {
            var prop = properties.Find(p => Shader.PropertyToID(p.name) == id);
            if (prop == null) properties.Add(prop = new MaterialProperty { name = Shader._names[id] });
            prop.texture = value;
        }
    }

    // Data keys: texture, rect (pixels), pivot (0..1 of rect), pixelsPerUnit; a blank one is a 1x1 unit quad.
    public class Sprite : Object
    {
        private Vector2 pivot = new Vector2(0.5f, 0.5f);
        internal readonly Dictionary<VertexAttribute, Array> _attributes = new();
        internal Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; } = new Rect(0, 0, 100, 100);
        public float pixelsPerUnit { get; private set; } = 100f;
        /// <summary>
        /// Always a four-corner quad over the whole rect, for example rect 100x100, 100 pixels per
        /// unit and pivot 0.5 give corners at plus or minus 0.5; Unity sprites with a tight mesh
        /// can have other vertex counts and shapes.
        /// </summary>
        public Vector2[] vertices
        {
            get
            {
                float w = rect.width / pixelsPerUnit, h = rect.height / pixelsPerUnit, x = -pivot.x * w, y = -pivot.y * h;
                return new[] { new Vector2(x, y), new Vector2(x, y + h), new Vector2(x + w, y + h), new Vector2(x + w, y) };
            }
        }
        public Vector2[] uv
        {
            get
            {
                float tw = texture != null ? texture.width : rect.width, th = texture != null ? texture.height : rect.height;
                float x0 = rect.x / tw, y0 = rect.y / th, x1 = rect.xMax / tw, y1 = rect.yMax / th;
                return new[] { new Vector2(x0, y0), new Vector2(x0, y1), new Vector2(x1, y1), new Vector2(x1, y0) };
            }
        }
        public ushort[] triangles => new ushort[] { 0, 1, 2, 2, 3, 0 };
        public Bounds bounds
        {
            get
            {
                var v = vertices;
                var b = new Bounds(v[0], Vector3.zero);
                b.Encapsulate(v[2]);
                return b;
            }
        }
    }

    public class Mesh : Object
    {
        Vector3[] _vertices = Array.Empty<Vector3>();
        Vector2[] _uv = Array.Empty<Vector2>();
        int[] _triangles = Array.Empty<int>();
        public Mesh() { }
        public IndexFormat indexFormat { get; set; }
        public Bounds bounds { get; set; }
        public void Clear() { _vertices = Array.Empty<Vector3>(); _uv = Array.Empty<Vector2>(); _triangles = Array.Empty<int>(); }
        public void SetVertices(List<Vector3> vertices) => _vertices = vertices.ToArray();
        /// <summary>
        /// Only UV channel 0 is kept and other channels are dropped, and SetTriangles ignores its
        /// submesh, unlike Unity, which stores each channel and submesh.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) _uv = uvs.ToArray(); }
        public void SetTriangles(List<int> triangles, int submesh) => _triangles = triangles.ToArray();
        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(_vertices[0], Vector3.zero);
            foreach (var v in _vertices) b.Encapsulate(v);
            bounds = b;
        }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }
        /// <summary>
        /// Write-only here and it just replaces the shared material, unlike Unity, where material
        /// can also be read and hands out a per-renderer copy.
        /// </summary>
        public Material material { set => sharedMaterial = value; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return base.bounds;
                var b = sprite.bounds;
                b.center += transform.position;
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh == null) return base.bounds;
                var b = mesh.bounds;
                b.center += transform.position;
                return b;
            }
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh { set => sharedMesh = value; }
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
    public enum VertexAttribute { Position, Tangent, TexCoord0, TexCoord1 }
}

namespace UnityEngine.U2D
{
    public static class SpriteDataAccessExtensions
    {
        public static bool HasVertexAttribute(this Sprite sprite, Rendering.VertexAttribute channel) =>
            channel is Rendering.VertexAttribute.Position or Rendering.VertexAttribute.TexCoord0 || sprite._attributes.ContainsKey(channel);
        public static void SetVertexAttribute<T>(this Sprite sprite, Rendering.VertexAttribute channel, Unity.Collections.NativeArray<T> values) where T : struct =>
            sprite._attributes[channel] = values.ToArray();
    }
}

namespace Unity.Collections
{
    public enum Allocator { Temp }

    public struct NativeArray<T> where T : struct
    {
        readonly T[] _items;
        public NativeArray(T[] array, Allocator allocator) { _items = (T[])array.Clone(); }
        public T[] ToArray() => (T[])_items.Clone();
    }
}
