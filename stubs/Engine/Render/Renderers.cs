// Stand-in for the Unity engine: the renderer components (sprite and mesh renderers, mesh filters, sorting groups); nothing is drawn.
using System;

namespace UnityEngine
{
    /// <summary>
    /// The base of the components that draw something: draw order (sorting layer and order) and materials. Reading
    /// material gives the renderer its own copy of the shared material the first time, so changing it leaves other
    /// renderers alone; sharedMaterial is the material as assigned.
    /// </summary>
    public abstract class Renderer : Component
    {
        private bool _enabled = true;
        private int _sortingOrder;
        private string _sortingLayerName = "Default";
        private Material _sharedMaterial;

        // The copy this renderer made for itself; not carried over by Instantiate, so a clone makes its own.
        [NonSerialized]
        private Material _instanceMaterial;

        // Per-renderer property overrides (SetPropertyBlock).
        [NonSerialized]
        private MaterialPropertyBlock _propertyBlock;

        public bool enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public int sortingOrder
        {
            get { return _sortingOrder; }
            set { _sortingOrder = value; }
        }

        public string sortingLayerName
        {
            get { return _sortingLayerName; }
            set { _sortingLayerName = value ?? "Default"; }
        }

        public Material sharedMaterial
        {
            get { return _sharedMaterial; }
            set { _sharedMaterial = value; }
        }

        public Material material
        {
            get
            {
                if (_sharedMaterial == null)
                    return null;
                if (!ReferenceEquals(_sharedMaterial, _instanceMaterial))
                {
                    _instanceMaterial = _sharedMaterial.Duplicate(_sharedMaterial.name + " (Instance)");
                    _sharedMaterial = _instanceMaterial;
                }
                return _instanceMaterial;
            }
            set { _sharedMaterial = value; }
        }

        /// <summary>Copies the renderer's property overrides into the given block.</summary>
        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null)
                throw new ArgumentNullException("properties");
            if (_propertyBlock != null)
                _propertyBlock.CopyTo(properties);
            else
                properties.Clear();
        }

        /// <summary>Keeps a copy of the block as the renderer's property overrides; null clears them.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null)
            {
                _propertyBlock = null;
                return;
            }
            _propertyBlock = new MaterialPropertyBlock();
            properties.CopyTo(_propertyBlock);
        }
    }

    /// <summary>Draws a sprite. A new one has no sprite, a white tint and a shared default sprite material.</summary>
    public sealed class SpriteRenderer : Renderer
    {
        private static Material _defaultMaterial;

        private Sprite _sprite;
        private Color _color = Color.white;
        private bool _flipX;
        private bool _flipY;

        private SpriteRenderer()
        {
            sharedMaterial = DefaultMaterial;
        }

        /// <summary>The material every new sprite renderer shares, as the engine's built-in sprite material.</summary>
        internal static Material DefaultMaterial
        {
            get
            {
                if (_defaultMaterial == null)
                    _defaultMaterial = new Material { name = "Sprites-Default" };
                return _defaultMaterial;
            }
        }

        public Sprite sprite
        {
            get { return _sprite; }
            set { _sprite = value; }
        }

        public Color color
        {
            get { return _color; }
            set { _color = value; }
        }

        public bool flipX
        {
            get { return _flipX; }
            set { _flipX = value; }
        }

        public bool flipY
        {
            get { return _flipY; }
            set { _flipY = value; }
        }
    }

    /// <summary>Draws the mesh of the MeshFilter on the same object. A new one has no material.</summary>
    public sealed class MeshRenderer : Renderer
    {
    }

    /// <summary>
    /// Holds the mesh a MeshRenderer draws. Reading mesh gives the filter its own copy of a shared mesh (or a new
    /// empty mesh when it has none), so changing it leaves other filters alone; sharedMesh is the mesh as assigned.
    /// </summary>
    public sealed class MeshFilter : Component
    {
        private Mesh _sharedMesh;

        [NonSerialized]
        private Mesh _instanceMesh;

        public Mesh sharedMesh
        {
            get { return _sharedMesh; }
            set { _sharedMesh = value; }
        }

        public Mesh mesh
        {
            get
            {
                if (_sharedMesh == null)
                {
                    _instanceMesh = new Mesh();
                    _sharedMesh = _instanceMesh;
                }
                else if (!ReferenceEquals(_sharedMesh, _instanceMesh))
                {
                    _instanceMesh = _sharedMesh.Duplicate(_sharedMesh.name + " Instance");
                    _sharedMesh = _instanceMesh;
                }
                return _instanceMesh;
            }
            set
            {
                // A mesh given through mesh belongs to this filter: reading it back answers the same mesh.
                _sharedMesh = value;
                _instanceMesh = value;
            }
        }
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>Sorts a whole object tree as one unit among the other renderers: its own sorting layer and order.</summary>
    public sealed class SortingGroup : Behaviour
    {
        private int _sortingOrder;
        private string _sortingLayerName = "Default";

        public int sortingOrder
        {
            get { return _sortingOrder; }
            set { _sortingOrder = value; }
        }

        public string sortingLayerName
        {
            get { return _sortingLayerName; }
            set { _sortingLayerName = value ?? "Default"; }
        }
    }
}
