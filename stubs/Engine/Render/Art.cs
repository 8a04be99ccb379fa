// Stand-in for the Unity engine: the art assets (textures, sprites, materials, meshes), blank placeholders with the data the game reads.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A picture. Blank placeholders are 100 x 100 pixels.</summary>
    public class Texture : Object, IArtAsset
    {
        internal const int PlaceholderSize = 100;

        private int _width = PlaceholderSize;
        private int _height = PlaceholderSize;

        internal Texture()
        {
        }

        internal Texture(int width, int height)
        {
            _width = width;
            _height = height;
        }

        public virtual int width
        {
            get { return _width; }
        }

        public virtual int height
        {
            get { return _height; }
        }
    }

    public class Texture2D : Texture
    {
        internal Texture2D()
        {
        }

        public Texture2D(int width, int height) : base(width, height)
        {
        }
    }

    /// <summary>
    /// A part of a texture drawn as a 2D picture. A blank placeholder covers a whole 100 x 100 texture at 100 pixels
    /// per unit, pivoted at its centre, so it is one world unit square.
    /// </summary>
    public sealed class Sprite : Object, IArtAsset
    {
        private Texture2D _texture;
        private Rect _rect = new Rect(0f, 0f, Texture.PlaceholderSize, Texture.PlaceholderSize);
        private Vector2 _pivot = new Vector2(Texture.PlaceholderSize / 2f, Texture.PlaceholderSize / 2f);
        private float _pixelsPerUnit = 100f;

        internal Sprite()
        {
        }

        /// <summary>The texture the sprite is cut from; a placeholder's is a blank texture of the sprite's size.</summary>
        public Texture2D texture
        {
            get
            {
                if (_texture == null)
                    _texture = new Texture2D((int)_rect.width, (int)_rect.height) { name = name };
                return _texture;
            }
        }

        /// <summary>The sprite's area on its texture, in pixels.</summary>
        public Rect rect
        {
            get { return _rect; }
        }

        /// <summary>The pivot in pixels from the bottom left of the rect.</summary>
        public Vector2 pivot
        {
            get { return _pivot; }
        }

        /// <summary>The sprite's extent in its own space, in world units, with the pivot at the origin.</summary>
        public Bounds bounds
        {
            get
            {
                float w = _rect.width / _pixelsPerUnit;
                float h = _rect.height / _pixelsPerUnit;
                Vector3 center = new Vector3(w / 2f - _pivot.x / _pixelsPerUnit, h / 2f - _pivot.y / _pixelsPerUnit, 0f);
                return new Bounds(center, new Vector3(w, h, 0f));
            }
        }
    }

    /// <summary>
    /// How a surface is drawn: named shader properties (colours, numbers, textures). Any property name is accepted;
    /// a placeholder starts with a white _Color and a blank main texture.
    /// </summary>
    public class Material : Object, IArtAsset
    {
        private const string ColorProperty = "_Color";
        private const string MainTextureProperty = "_MainTex";

        private Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        private Dictionary<string, float> _floats = new Dictionary<string, float>();
        private Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();

        internal Material()
        {
            _colors[ColorProperty] = Color.white;
            _textures[MainTextureProperty] = new Texture2D();
        }

        public Material(Material source)
        {
            CopyFrom(source);
            name = source.name;
        }

        public bool enableInstancing { get; set; }

        public Color color
        {
            get { return GetColor(ColorProperty); }
            set { SetColor(ColorProperty, value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture(MainTextureProperty); }
            set { SetTexture(MainTextureProperty, value); }
        }

        public void SetColor(string name, Color value)
        {
            _colors[name] = value;
        }

        /// <summary>The colour property, or transparent black when the material has none by that name.</summary>
        public Color GetColor(string name)
        {
            return _colors.TryGetValue(name, out Color value) ? value : new Color(0f, 0f, 0f, 0f);
        }

        public void SetFloat(string name, float value)
        {
            _floats[name] = value;
        }

        public float GetFloat(string name)
        {
            return _floats.TryGetValue(name, out float value) ? value : 0f;
        }

        public void SetTexture(string name, Texture value)
        {
            _textures[name] = value;
        }

        public Texture GetTexture(string name)
        {
            return _textures.TryGetValue(name, out Texture value) ? value : null;
        }

        private void CopyFrom(Material source)
        {
            _colors = new Dictionary<string, Color>(source._colors);
            _floats = new Dictionary<string, float>(source._floats);
            _textures = new Dictionary<string, Texture>(source._textures);
            enableInstancing = source.enableInstancing;
        }

        /// <summary>A copy with its own property tables, under the given name.</summary>
        internal Material Duplicate(string newName)
        {
            Material copy = new Material(this);
            copy.name = newName;
            return copy;
        }

        internal override Object CloneAsset()
        {
            return Duplicate(name + "(Clone)");
        }
    }

    /// <summary>Per-renderer shader property overrides that leave the shared material untouched.</summary>
    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();

        public void SetColor(string name, Color value)
        {
            _colors[name] = value;
        }

        public Color GetColor(string name)
        {
            return _colors.TryGetValue(name, out Color value) ? value : new Color(0f, 0f, 0f, 0f);
        }

        public void SetFloat(string name, float value)
        {
            _floats[name] = value;
        }

        public float GetFloat(string name)
        {
            return _floats.TryGetValue(name, out float value) ? value : 0f;
        }

        public void Clear()
        {
            _colors.Clear();
            _floats.Clear();
        }

        internal void CopyTo(MaterialPropertyBlock target)
        {
            target.Clear();
            foreach (KeyValuePair<string, Color> pair in _colors)
                target._colors[pair.Key] = pair.Value;
            foreach (KeyValuePair<string, float> pair in _floats)
                target._floats[pair.Key] = pair.Value;
        }
    }

    /// <summary>Triangle geometry: vertex positions, normals, texture coordinates and the triangle index list.</summary>
    public sealed class Mesh : Object, IArtAsset
    {
        private Vector3[] _vertices = new Vector3[0];
        private Vector3[] _normals = new Vector3[0];
        private Vector2[] _uv = new Vector2[0];
        private int[] _triangles = new int[0];
        private Bounds _bounds;

        public Mesh()
        {
        }

        /// <summary>Setting the vertices also recomputes the bounds.</summary>
        public Vector3[] vertices
        {
            get { return (Vector3[])_vertices.Clone(); }
            set
            {
                _vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone();
                RecalculateBounds();
            }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])_normals.Clone(); }
            set { _normals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])_uv.Clone(); }
            set { _uv = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        }

        /// <summary>
        /// Three vertex indices per triangle, each below the vertex count (so set the vertices first); a list that
        /// breaks this is refused with a logged error.
        /// </summary>
        public int[] triangles
        {
            get { return (int[])_triangles.Clone(); }
            set
            {
                int[] list = value ?? new int[0];
                if (list.Length % 3 != 0)
                {
                    Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                    return;
                }
                foreach (int index in list)
                    if (index < 0 || index >= _vertices.Length)
                    {
                        Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                        return;
                    }
                _triangles = (int[])list.Clone();
            }
        }

        /// <summary>The box around the vertices, in the mesh's own space.</summary>
        public Bounds bounds
        {
            get { return _bounds; }
            set { _bounds = value; }
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                _bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = _vertices[0];
            Vector3 max = _vertices[0];
            foreach (Vector3 v in _vertices)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            _bounds = new Bounds((min + max) / 2f, max - min);
        }

        /// <summary>Each vertex normal becomes the normalised sum of the face normals of the triangles that use it.</summary>
        public void RecalculateNormals()
        {
            Vector3[] sums = new Vector3[_vertices.Length];
            for (int i = 0; i + 2 < _triangles.Length; i += 3)
            {
                int a = _triangles[i];
                int b = _triangles[i + 1];
                int c = _triangles[i + 2];
                Vector3 face = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
                sums[a] += face;
                sums[b] += face;
                sums[c] += face;
            }
            for (int i = 0; i < sums.Length; i++)
                sums[i] = sums[i].normalized;
            _normals = sums;
        }

        public void Clear()
        {
            _vertices = new Vector3[0];
            _normals = new Vector3[0];
            _uv = new Vector2[0];
            _triangles = new int[0];
            _bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        internal Mesh Duplicate(string newName)
        {
            Mesh copy = new Mesh();
            copy._vertices = (Vector3[])_vertices.Clone();
            copy._normals = (Vector3[])_normals.Clone();
            copy._uv = (Vector2[])_uv.Clone();
            copy._triangles = (int[])_triangles.Clone();
            copy._bounds = _bounds;
            copy.name = newName;
            return copy;
        }

        internal override Object CloneAsset()
        {
            return Duplicate(name + "(Clone)");
        }
    }
}
