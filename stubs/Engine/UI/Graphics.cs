// Stand-in for the Unity engine: Graphic, the base of drawn UI elements, with Text and Image.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>A UI element that draws something: it has a colour and a rectangle. Nothing is drawn by the stand-in.</summary>
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField]
        private Color _color = Color.white;

        public virtual Color color
        {
            get { return _color; }
            set { _color = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }
    }

    /// <summary>A graphic that a mask can clip.</summary>
    public abstract class MaskableGraphic : Graphic
    {
    }

    /// <summary>A label: holds the string exactly as the game set it (null becomes empty, as in Unity).</summary>
    public class Text : MaskableGraphic
    {
        [SerializeField]
        private string _text = "";

        public virtual string text
        {
            get { return _text; }
            set { _text = value ?? ""; }
        }
    }

    /// <summary>A picture of a sprite, possibly only partly filled (a progress bar).</summary>
    public class Image : MaskableGraphic
    {
        [SerializeField]
        private Sprite _sprite;

        [SerializeField]
        private float _fillAmount = 1f;

        public Sprite sprite
        {
            get { return _sprite; }
            set { _sprite = value; }
        }

        /// <summary>How much of the image is shown when it is filled, from 0 to 1.</summary>
        public float fillAmount
        {
            get { return _fillAmount; }
            set { _fillAmount = Mathf.Clamp01(value); }
        }

        /// <summary>Gives the rectangle the size of the sprite, one unit a pixel.</summary>
        public virtual void SetNativeSize()
        {
            if (_sprite == null)
                return;
            Rect r = _sprite.rect;
            rectTransform.sizeDelta = new Vector2(r.width, r.height);
        }
    }
}
