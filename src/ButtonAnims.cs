using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A button drawn by its own animation: it shrinks while pressed and calls onClick on a click.
/// </summary>
public class ButtonAnims : ExtMonoBeh, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
{
    public Button.ButtonClickedEvent onClick = new Button.ButtonClickedEvent();

    public float PressedScale = 0.9f;

    private Vector3 _scale = Vector3.one;

    private bool _pressed;

    public void OnPointerDown(PointerEventData eventData)
    {
        if (_pressed)
            return;
        _pressed = true;
        _scale = transform.localScale;
        transform.localScale = _scale * PressedScale;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (!_pressed)
            return;
        _pressed = false;
        transform.localScale = _scale;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        onClick.Invoke();
    }
}
