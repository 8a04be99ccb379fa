// Stand-in for the Unity engine: ScrollRect, a view that scrolls its content rectangle.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Shows part of a larger content rectangle. The scroll position is read from and written to the content's
    /// place inside the scroll rect's own rectangle (the viewport): 0 is the left or bottom end, 1 the right or top end.</summary>
    public class ScrollRect : UIBehaviour
    {
        [SerializeField]
        private RectTransform _content;

        [SerializeField]
        private bool _horizontal = true;

        [SerializeField]
        private bool _vertical = true;

        /// <summary>The scrolled rectangle. An editor-made scroll rect always has one: when none was set, a child "Content"
        /// of the viewport's size is made.</summary>
        public RectTransform content
        {
            get
            {
                // When no content is set, this stub makes and keeps a child "Content" of the
                // scroll rect's size, unlike Unity, whose content getter only returns the assigned
                // rectangle, null included.
                if (_content == null && gameObject != null)
                {
                    GameObject child = new GameObject("Content");
                    child.transform.SetParent(transform, false);
                    _content = (RectTransform)child.transform;
                    _content.sizeDelta = ((RectTransform)transform).sizeDelta;
                }
                return _content;
            }
            set { _content = value; }
        }

        public bool horizontal
        {
            get { return _horizontal; }
            set { _horizontal = value; }
        }

        public bool vertical
        {
            get { return _vertical; }
            set { _vertical = value; }
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set
            {
                horizontalNormalizedPosition = value.x;
                verticalNormalizedPosition = value.y;
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return GetNormalized(0); }
            set { SetNormalized(0, value); }
        }

        public float verticalNormalizedPosition
        {
            get { return GetNormalized(1); }
            set { SetNormalized(1, value); }
        }

        private float GetNormalized(int axis)
        {
            if (_content == null)
                return 0f;
            ContentBounds(out Vector2 contentMin, out Vector2 contentMax);
            Rect view = ((RectTransform)transform).rect;
            float viewMin = axis == 0 ? view.xMin : view.yMin;
            float viewSize = axis == 0 ? view.width : view.height;
            float cMin = axis == 0 ? contentMin.x : contentMin.y;
            float hidden = (axis == 0 ? contentMax.x - contentMin.x : contentMax.y - contentMin.y) - viewSize;
            if (Mathf.Abs(hidden) < 0.0001f)
                return viewMin > cMin + 0.0001f ? 1f : 0f;
            return (viewMin - cMin) / hidden;
        }

        private void SetNormalized(int axis, float value)
        {
            if (_content == null)
                return;
            ContentBounds(out Vector2 contentMin, out Vector2 contentMax);
            Rect view = ((RectTransform)transform).rect;
            float viewMin = axis == 0 ? view.xMin : view.yMin;
            float viewSize = axis == 0 ? view.width : view.height;
            float cMin = axis == 0 ? contentMin.x : contentMin.y;
            float hidden = (axis == 0 ? contentMax.x - contentMin.x : contentMax.y - contentMin.y) - viewSize;
            float shift = viewMin - value * hidden - cMin;
            if (Mathf.Abs(shift) < 0.0001f)
                return;
            Vector3 local = axis == 0 ? new Vector3(shift, 0f, 0f) : new Vector3(0f, shift, 0f);
            Vector3 worldShift = transform.TransformPoint(local) - transform.TransformPoint(new Vector3(0f, 0f, 0f));
            _content.position = _content.position + worldShift;
        }

        /// <summary>The content's rectangle in the scroll rect's own space.</summary>
        private void ContentBounds(out Vector2 min, out Vector2 max)
        {
            Vector3[] corners = new Vector3[4];
            _content.GetWorldCorners(corners);
            min = new Vector2(float.MaxValue, float.MaxValue);
            max = new Vector2(float.MinValue, float.MinValue);
            foreach (Vector3 corner in corners)
            {
                Vector3 p = transform.InverseTransformPoint(corner);
                min = new Vector2(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y));
                max = new Vector2(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y));
            }
        }
    }
}
