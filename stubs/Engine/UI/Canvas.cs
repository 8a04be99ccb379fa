// Stand-in for the Unity engine: Canvas, the root of a drawn UI tree, and CanvasScaler, which sizes it to the screen.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>The area UI elements are drawn in; a nested canvas may draw in its own sorting order.</summary>
    public sealed class Canvas : Behaviour
    {
        [SerializeField]
        private bool _overrideSorting;

        [SerializeField]
        private int _sortingOrder;

        [SerializeField]
        private RenderMode _renderMode = RenderMode.ScreenSpaceCamera;

        /// <summary>How the canvas is drawn: by a camera (the stand-in's default, as the game's canvases are), or straight
        /// on the screen (ScreenSpaceOverlay), its world units being screen pixels; RectTransformUtility then ignores the
        /// camera it is given.</summary>
        public RenderMode renderMode
        {
            get { return _renderMode; }
            set { _renderMode = value; }
        }

        /// <summary>Whether a nested canvas uses its own sortingOrder rather than its parent's.</summary>
        public bool overrideSorting
        {
            get { return _overrideSorting; }
            set { _overrideSorting = value; }
        }

        public int sortingOrder
        {
            get { return _sortingOrder; }
            set { _sortingOrder = value; }
        }
    }
}

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }
}

namespace UnityEngine.UI
{
    /// <summary>Scales a canvas to the screen; the layout is made for referenceResolution.</summary>
    public class CanvasScaler : UIBehaviour
    {
        [SerializeField]
        private Vector2 _referenceResolution = new Vector2(800f, 600f);

        public Vector2 referenceResolution
        {
            get { return _referenceResolution; }
            set { _referenceResolution = value; }
        }
    }
}
