// Stand-in for the Unity engine: Transform and RectTransform, the position of an object in the tree.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        private Vector3 _localPosition = new Vector3(0f, 0f, 0f);
        private Quaternion _localRotation = new Quaternion(0f, 0f, 0f, 1f);
        private Vector3 _localScale = new Vector3(1f, 1f, 1f);

        public Vector3 localPosition
        {
            get { return _localPosition; }
            set { _localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return _localRotation; }
            set { _localRotation = value; }
        }

        public Vector3 localScale
        {
            get { return _localScale; }
            set { _localScale = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return _localRotation.eulerAngles; }
            set { _localRotation = Quaternion.Euler(value.x, value.y, value.z); }
        }

        public Vector3 position
        {
            get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
            set { _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
            set { _localRotation = _parent == null ? value : Inverse(_parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value.x, value.y, value.z); }
        }

        public Vector3 lossyScale
        {
            get
            {
                Vector3 s = _parent == null ? new Vector3(1f, 1f, 1f) : _parent.lossyScale;
                return new Vector3(s.x * _localScale.x, s.y * _localScale.y, s.z * _localScale.z);
            }
        }

        public Vector3 right
        {
            get { return rotation * new Vector3(1f, 0f, 0f); }
        }

        public Vector3 up
        {
            get { return rotation * new Vector3(0f, 1f, 0f); }
        }

        public Vector3 forward
        {
            get { return rotation * new Vector3(0f, 0f, 1f); }
        }

        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t._parent != null)
                    t = t._parent;
                return t;
            }
        }

        public int childCount
        {
            get { return _children.Count; }
        }

        public void SetParent(Transform newParent)
        {
            SetParent(newParent, true);
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == _parent)
                return;
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            if (wasActive && newParent != null && !newParent.gameObject.activeInHierarchy)
                EngineHost.Deactivated(gameObject);
            string oldScene = root.gameObject._scene;
            if (_parent != null)
                _parent._children.Remove(this);
            _parent = newParent;
            if (newParent != null)
            {
                newParent._children.Add(this);
                gameObject._isAsset = newParent.root.gameObject._isAsset;
            }
            else
                gameObject._scene = oldScene;
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
            }
            if (!wasActive && gameObject.activeInHierarchy)
                EngineHost.Activated(gameObject);
        }

        public Transform GetChild(int index)
        {
            return _children[index];
        }

        /// <summary>Finds a child by name, or by a path of names separated by '/', inactive ones included.</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                if (part.Length == 0)
                    continue;
                Transform next = null;
                foreach (Transform child in t._children)
                    if (child.name == part && !child._destroyed)
                    {
                        next = child;
                        break;
                    }
                if (next == null)
                    return null;
                t = next;
            }
            return t;
        }

        public Transform FindChild(string path)
        {
            return Find(path);
        }

        public void SetSiblingIndex(int index)
        {
            if (_parent == null)
                return;
            _parent._children.Remove(this);
            _parent._children.Insert(Mathf.Clamp(index, 0, _parent._children.Count), this);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public Vector3 TransformPoint(Vector3 local)
        {
            Vector3 scaled = new Vector3(local.x * _localScale.x, local.y * _localScale.y, local.z * _localScale.z);
            Vector3 p = _localRotation * scaled + _localPosition;
            return _parent == null ? p : _parent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 world)
        {
            Vector3 p = _parent == null ? world : _parent.InverseTransformPoint(world);
            Vector3 r = Inverse(_localRotation) * (p - _localPosition);
            return new Vector3(Div(r.x, _localScale.x), Div(r.y, _localScale.y), Div(r.z, _localScale.z));
        }

        public void Translate(Vector3 translation)
        {
            Translate(translation, Space.Self);
        }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position = position + (relativeTo == Space.Self ? rotation * translation : translation);
        }

        public void Rotate(Vector3 eulers)
        {
            _localRotation = _localRotation * Quaternion.Euler(eulers.x, eulers.y, eulers.z);
        }

        public void Rotate(float x, float y, float z)
        {
            Rotate(new Vector3(x, y, z));
        }

        public IEnumerator GetEnumerator()
        {
            return _children.ToArray().GetEnumerator();
        }

        private static Quaternion Inverse(Quaternion q)
        {
            return new Quaternion(-q.x, -q.y, -q.z, q.w);
        }

        private static float Div(float a, float b)
        {
            return b == 0f ? 0f : a / b;
        }
    }

    public enum Space
    {
        World,
        Self
    }

    /// <summary>Every object of the stand-in carries a RectTransform, so UI and world code find the one they ask for.</summary>
    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        /// <summary>
        /// This reads and writes the x and y of localPosition whatever the anchors, while in Unity
        /// it is measured from the anchor reference point, so the two agree only when that point
        /// sits at the parent's pivot.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Rect rect
        {
            // The size is sizeDelta alone, so stretched anchors (anchorMin differing from
            // anchorMax) do not add the parent's size to it as they do in Unity.
            get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); }
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }
    }
}
