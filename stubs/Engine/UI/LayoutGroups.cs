// Stand-in for the Unity engine: the layout groups that place a UI object's children in a row or a grid.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Places the active children of its object. As in the engine, the layout is redone at the end of a frame in
    /// which something it depends on changed (children shown, hidden, added or removed, sizes, settings), so a
    /// child's position is up to date from the next frame on.</summary>
    public abstract class LayoutGroup : UIBehaviour
    {
        [NonSerialized]
        private string _lastState;

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        /// <summary>The children the group places: the active ones, in order.</summary>
        protected List<RectTransform> rectChildren
        {
            get
            {
                List<RectTransform> list = new List<RectTransform>();
                foreach (Transform child in transform)
                    if (child.gameObject.activeSelf && child is RectTransform rt)
                        list.Add(rt);
                return list;
            }
        }

        /// <summary>Places the children now.</summary>
        protected abstract void Arrange(List<RectTransform> children);

        /// <summary>A description of the group's settings; a change of it redoes the layout.</summary>
        protected abstract string Settings();

        protected override void OnEnable()
        {
            base.OnEnable();
            _lastState = null;
        }

        protected virtual void LateUpdate()
        {
            List<RectTransform> children = rectChildren;
            System.Text.StringBuilder state = new System.Text.StringBuilder(Settings());
            state.Append('|').Append(rectTransform.sizeDelta.x).Append(',').Append(rectTransform.sizeDelta.y);
            foreach (RectTransform child in children)
                state.Append('|').Append(child.GetInstanceID()).Append(':').Append(child.sizeDelta.x).Append(',').Append(child.sizeDelta.y);
            string now = state.ToString();
            if (now == _lastState)
                return;
            _lastState = now;
            Arrange(children);
        }

        /// <summary>Puts a child's rectangle with its top-left corner at (left, top) of the group's rectangle.</summary>
        protected void PlaceTopLeft(RectTransform child, float left, float top, Vector2 size)
        {
            Rect area = rectTransform.rect;
            child.sizeDelta = size;
            float x = area.xMin + left + size.x * child.pivot.x;
            float y = area.yMax - top - size.y * (1f - child.pivot.y);
            child.localPosition = new Vector3(x, y, child.localPosition.z);
        }
    }

    /// <summary>A layout group that places its children one after another along one axis.</summary>
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField]
        private float _spacing;

        /// <summary>The gap between two children.</summary>
        public float spacing
        {
            get { return _spacing; }
            set { _spacing = value; }
        }

        protected override string Settings()
        {
            return _spacing.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Places its children left to right along the top edge, each keeping its own size.</summary>
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override void Arrange(List<RectTransform> children)
        {
            float left = 0f;
            foreach (RectTransform child in children)
            {
                PlaceTopLeft(child, left, 0f, child.sizeDelta);
                left += child.sizeDelta.x + spacing;
            }
        }
    }

    /// <summary>Places its children in cells of one size, row by row from the top-left corner.</summary>
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint
        {
            Flexible,
            FixedColumnCount,
            FixedRowCount
        }

        [SerializeField]
        private Vector2 _cellSize = new Vector2(100f, 100f);

        [SerializeField]
        private Vector2 _spacing = new Vector2(0f, 0f);

        [SerializeField]
        private Constraint _constraint = Constraint.Flexible;

        [SerializeField]
        private int _constraintCount = 2;

        public Vector2 cellSize
        {
            get { return _cellSize; }
            set { _cellSize = value; }
        }

        public Vector2 spacing
        {
            get { return _spacing; }
            set { _spacing = value; }
        }

        /// <summary>How the number of columns is chosen: to fit the width (Flexible), constraintCount columns, or
        /// constraintCount rows.</summary>
        public Constraint constraint
        {
            get { return _constraint; }
            set { _constraint = value; }
        }

        public int constraintCount
        {
            get { return _constraintCount; }
            set { _constraintCount = Math.Max(1, value); }
        }

        protected override string Settings()
        {
            return _cellSize.x + "," + _cellSize.y + "," + _spacing.x + "," + _spacing.y + "," + _constraint + "," + _constraintCount;
        }

        protected override void Arrange(List<RectTransform> children)
        {
            int columns = Columns(children.Count);
            for (int i = 0; i < children.Count; i++)
            {
                int column = i % columns;
                int row = i / columns;
                PlaceTopLeft(children[i], column * (_cellSize.x + _spacing.x), row * (_cellSize.y + _spacing.y), _cellSize);
            }
        }

        private int Columns(int count)
        {
            if (_constraint == Constraint.FixedColumnCount)
                return _constraintCount;
            if (_constraint == Constraint.FixedRowCount)
                return Math.Max(1, (count + _constraintCount - 1) / _constraintCount);
            float width = rectTransform.rect.width;
            float pitch = _cellSize.x + _spacing.x;
            return pitch <= 0f ? 1 : Math.Max(1, (int)Math.Floor((width + _spacing.x + 0.001f) / pitch));
        }
    }
}
