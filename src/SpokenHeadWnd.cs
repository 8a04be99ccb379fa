using UnityEngine;
using UnityEngine.UI;
using utils;

/// <summary>
/// The tutorial's spoken head, an overlay over the farm. Setup shows a character's head with a
/// line of text at one of the head slots, and can cut a hole in the dimming around the place to
/// touch, with an arrow pointing at it. SetupTips shows a speech bubble instead, with an arrow at
/// a point of the screen in one of eight directions. A finger can be shown to play a gesture.
/// Texts are language keys.
/// </summary>
internal class SpokenHeadWnd : GuiScreen
{
    /// <summary>
    /// How far the bubble stands from the arrow's point, in canvas units.
    /// </summary>
    private const float TipsDistance = 200f;

    [SerializeField] private RectTransform _head;
    [SerializeField] private Image _headPers;
    [SerializeField] private Text _headText;

    /// <summary>
    /// The places the head can stand, by the HeadPos of the tutorial's steps.
    /// </summary>
    [SerializeField] private RectTransform[] _headSlots;

    [SerializeField] private RectTransform _hole;

    [SerializeField] private RectTransform _tips;
    [SerializeField] private Image _tipsPers;
    [SerializeField] private Text _tipsText;

    [SerializeField] private RectTransform _arrow;

    [SerializeField] private Image _finger;

    /// <summary>
    /// The head at slot head with the text; a hole of holeSize at holePos (none when holeSize is
    /// zero) with the arrow shifted by arrowOffs from the hole and pointing at it.
    /// </summary>
    public void Setup(int head, string pers, string text, Vector2 holePos, Vector2 holeSize, Vector2 arrowOffs)
    {
        _tips.gameObject.SetActive(false);
        _head.gameObject.SetActive(true);
        if (head >= 0 && head < _headSlots.Length)
        {
            _head.position = _headSlots[head].position;
        }
        _headPers.sprite = ResStorage.GetSprite(pers);
        _headText.text = Lang.Get(text);

        bool hole = holeSize != Vector2.zero;
        _hole.gameObject.SetActive(hole);
        _hole.anchoredPosition = holePos;
        _hole.sizeDelta = holeSize;

        _arrow.gameObject.SetActive(hole);
        _arrow.anchoredPosition = holePos + arrowOffs;
        _arrow.localRotation = Quaternion.Euler(0f, 0f, (float)System.Math.Atan2(-arrowOffs.y, -arrowOffs.x) * Mathf.Rad2Deg);

        HideFinger();
    }

    /// <summary>
    /// The bubble with the text and the arrow at pos, a point of this window. dir is where the
    /// target lies: 0 right, then counterclockwise by 45 degrees (2 up, 4 left, 6 down); the bubble
    /// stands on the other side of the arrow.
    /// </summary>
    public void SetupTips(int dir, string pers, string text, Vector2 pos)
    {
        _head.gameObject.SetActive(false);
        _hole.gameObject.SetActive(false);
        _tips.gameObject.SetActive(true);
        _tipsPers.sprite = ResStorage.GetSprite(pers);
        _tipsText.text = Lang.Get(text);

        float angle = dir * 45f;
        Vector2 toTarget = new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad));
        _arrow.gameObject.SetActive(true);
        _arrow.anchoredPosition = pos;
        _arrow.localRotation = Quaternion.Euler(0f, 0f, angle);
        _tips.anchoredPosition = pos - toTarget * TipsDistance;
    }

    /// <summary>
    /// Shows the finger at a world position, with the step's own tip (the bubble that SetupTips
    /// gave) in place of an earlier step's head.
    /// </summary>
    public void SetupFinger(Vector3 pos)
    {
        _head.gameObject.SetActive(false);
        _hole.gameObject.SetActive(false);
        _finger.enabled = true;
        _finger.transform.position = pos;
    }

    public Image GetFinger()
    {
        return _finger;
    }

    public void HideFinger()
    {
        _finger.enabled = false;
    }

    public void HideArrow()
    {
        _arrow.gameObject.SetActive(false);
    }
}
