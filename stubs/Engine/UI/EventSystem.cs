// Stand-in for the Unity engine: UIBehaviour, the base of the UI components, and EventSystem, the owner of pointer input.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>The base of every UI component: a MonoBehaviour whose life-cycle messages subclasses may override.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        /// <summary>True while the component is enabled and its object is active in the hierarchy.</summary>
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    /// <summary>The scene's event system: the one most recently enabled is current.</summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> _enabled = new List<EventSystem>();
        private static EventSystem _current;

        [SerializeField]
        private int _pixelDragThreshold = 10;

        public static EventSystem current
        {
            get
            {
                if (_current == null)
                {
                    _enabled.RemoveAll(e => e == null);
                    _current = _enabled.Count > 0 ? _enabled[_enabled.Count - 1] : null;
                }
                return _current;
            }
            set { _current = value; }
        }

        /// <summary>How far, in pixels, a pointer must move before a press becomes a drag.</summary>
        public int pixelDragThreshold
        {
            get { return _pixelDragThreshold; }
            set { _pixelDragThreshold = value; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _enabled.Remove(this);
            _enabled.Add(this);
            _current = this;
        }

        protected override void OnDisable()
        {
            _enabled.Remove(this);
            if (ReferenceEquals(_current, this))
                _current = _enabled.Count > 0 ? _enabled[_enabled.Count - 1] : null;
            base.OnDisable();
        }
    }
}
