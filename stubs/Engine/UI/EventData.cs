// Stand-in for the Unity engine: the data of UI events and the interfaces of the components that handle them.
namespace UnityEngine.EventSystems
{
    /// <summary>The data every UI event carries: the event system that sent it (null when sent by hand).</summary>
    public class BaseEventData
    {
        private readonly EventSystem _eventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            _eventSystem = eventSystem;
        }

        protected EventSystem eventSystem
        {
            get { return _eventSystem; }
        }
    }

    /// <summary>The data of a pointer (mouse or touch) event.</summary>
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        /// <summary>The pointer's position on the screen, in pixels.</summary>
        public Vector2 position { get; set; }
    }

    /// <summary>Marks the interfaces of UI event handlers.</summary>
    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }
}
