// Stand-in for the Unity engine: Selectable, the base of UI controls, with Button, Toggle, ToggleGroup and Slider.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>A control the pointer can press; it reacts only while active, enabled and interactable.</summary>
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField]
        private bool _interactable = true;

        [NonSerialized]
        private bool _pointerDown;

        public bool interactable
        {
            get { return _interactable; }
            set
            {
                _interactable = value;
                if (!value)
                    _pointerDown = false;
            }
        }

        public virtual bool IsInteractable()
        {
            return _interactable;
        }

        /// <summary>True between a pointer's press on the control and its release.</summary>
        protected bool IsPressed()
        {
            return _pointerDown && IsActive() && IsInteractable();
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable())
                _pointerDown = true;
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            _pointerDown = false;
        }

        protected override void OnDisable()
        {
            _pointerDown = false;
            base.OnDisable();
        }
    }

    /// <summary>A push button: a click calls the listeners of onClick.</summary>
    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField]
        private ButtonClickedEvent _onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return _onClick; }
            set { _onClick = value; }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
                return;
            _onClick.Invoke();
        }
    }

    /// <summary>An on/off switch: a click flips it; in a group, turning one on turns the others off.</summary>
    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField]
        private bool _isOn;

        [SerializeField]
        private ToggleGroup _group;

        [SerializeField]
        private ToggleEvent _onValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged
        {
            get { return _onValueChanged; }
            set { _onValueChanged = value; }
        }

        /// <summary>Setting a new value calls the listeners of onValueChanged.</summary>
        public bool isOn
        {
            get { return _isOn; }
            set { Set(value); }
        }

        public ToggleGroup group
        {
            get { return _group; }
            set
            {
                if (_group != null)
                    _group.UnregisterToggle(this);
                _group = value;
                if (_group != null && IsActive())
                    _group.RegisterToggle(this);
                if (_group != null && _isOn && IsActive())
                    _group.NotifyToggleOn(this);
            }
        }

        private void Set(bool value)
        {
            if (_isOn == value)
                return;
            // In a group that must keep one toggle on, the last toggle that is on can't be turned off.
            if (!value && _group != null && IsActive() && !_group.allowSwitchOff && !_group.AnyOtherToggleOn(this))
                return;
            _isOn = value;
            if (value && _group != null && IsActive())
                _group.NotifyToggleOn(this);
            _onValueChanged.Invoke(_isOn);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
                return;
            isOn = !isOn;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (_group != null)
            {
                _group.RegisterToggle(this);
                if (_isOn)
                    _group.NotifyToggleOn(this);
            }
        }

        protected override void OnDisable()
        {
            if (_group != null)
                _group.UnregisterToggle(this);
            base.OnDisable();
        }
    }

    /// <summary>Keeps at most one of its enabled toggles on.</summary>
    public class ToggleGroup : UIBehaviour
    {
        [SerializeField]
        private bool _allowSwitchOff;

        [NonSerialized]
        private List<Toggle> _toggles = new List<Toggle>();

        /// <summary>Whether the toggle that is on may be turned off, leaving none on.</summary>
        public bool allowSwitchOff
        {
            get { return _allowSwitchOff; }
            set { _allowSwitchOff = value; }
        }

        private List<Toggle> Toggles
        {
            get
            {
                if (_toggles == null)
                    _toggles = new List<Toggle>();
                _toggles.RemoveAll(t => t == null);
                return _toggles;
            }
        }

        internal void RegisterToggle(Toggle toggle)
        {
            if (!Toggles.Contains(toggle))
                Toggles.Add(toggle);
        }

        internal void UnregisterToggle(Toggle toggle)
        {
            Toggles.Remove(toggle);
        }

        /// <summary>Turns off every other toggle of the group, calling their listeners.</summary>
        public void NotifyToggleOn(Toggle toggle)
        {
            foreach (Toggle other in Toggles.ToArray())
                if (!ReferenceEquals(other, toggle) && other.isOn)
                    other.isOn = false;
        }

        internal bool AnyOtherToggleOn(Toggle toggle)
        {
            foreach (Toggle other in Toggles)
                if (!ReferenceEquals(other, toggle) && other.isOn)
                    return true;
            return false;
        }
    }

    /// <summary>A value between minValue and maxValue; setting a new value calls the listeners of onValueChanged. The
    /// pointer pressed on it or dragged over it sets the value from where it is along the slider, left to right.</summary>
    public class Slider : Selectable, IDragHandler
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField]
        private float _minValue;

        [SerializeField]
        private float _maxValue = 1f;

        [SerializeField]
        private float _value;

        [SerializeField]
        private SliderEvent _onValueChanged = new SliderEvent();

        public SliderEvent onValueChanged
        {
            get { return _onValueChanged; }
            set { _onValueChanged = value; }
        }

        public float minValue
        {
            get { return _minValue; }
            set
            {
                _minValue = value;
                Set(_value);
            }
        }

        public float maxValue
        {
            get { return _maxValue; }
            set
            {
                _maxValue = value;
                Set(_value);
            }
        }

        public virtual float value
        {
            get { return _value; }
            set { Set(value); }
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            if (IsPressed())
                SetFromPointer(eventData.position);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (IsPressed())
                SetFromPointer(eventData.position);
        }

        private void SetFromPointer(Vector2 screen)
        {
            RectTransform rect = transform as RectTransform;
            Vector2 local;
            if (rect == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, screen, Camera.main, out local))
                return;
            Rect r = rect.rect;
            Set(Mathf.Lerp(_minValue, _maxValue, r.width > 0f ? (local.x - r.xMin) / r.width : 0f));
        }

        private void Set(float input)
        {
            float low = Mathf.Min(_minValue, _maxValue);
            float high = Mathf.Max(_minValue, _maxValue);
            float clamped = Mathf.Clamp(input, low, high);
            if (clamped == _value)
                return;
            _value = clamped;
            _onValueChanged.Invoke(_value);
        }
    }
}
