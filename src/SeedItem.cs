using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Seed or recipe button of SoilNode ("btn_seed0..5") and CraftNode ("btn_craft0..4"): shows a
/// resource's icon, reports a press, a drag start and a click. Empty when the resource is null;
/// after ShowLock or HideItem it reports nothing until the next Setup.
/// </summary>
internal class SeedItem : ExtMonoBeh, IPointerDownHandler, IBeginDragHandler
{
    private Image _icon;
    private Image _bkg;
    private Transform _needLevel;
    private Text _textLevel;
    private bool _block;

    public UnityAction<SeedItem> OnDrag;
    public UnityAction<SeedItem> OnPress;
    public UnityAction<SeedItem> OnClick;

    public DbResParam Plant { get; private set; }

    private void Awake()
    {
        _icon = Helper.GetChild<Image>(gameObject, "icon");
        _bkg = Helper.GetChild<Image>(gameObject, "fon");
        _needLevel = Helper.GetChild<Transform>(gameObject, "need_level");
        _textLevel = Helper.GetChild<Text>(gameObject, "need_level_val");
        Button b = GetComponent<Button>();
        if (b != null)
            b.onClick.AddListener(OnClickBtn);
    }

    /// <summary>
    /// Shows the resource (or an empty slot for null) and clears a lock or hide left from before.
    /// </summary>
    public void Setup(DbResParam plant)
    {
        Plant = plant;
        _block = false;

        if (_needLevel != null)
        {
            _needLevel.gameObject.SetActive(false);
        }

        _icon.gameObject.SetActive(true);
        _icon.enabled = plant != null;
        _icon.sprite = plant != null ? ResStorage.GetSprite(plant.Graphics.Icon) : null;
        if (_bkg != null)
        {
            _bkg.color = Helper.ColorFromInt64(plant != null ? 0xFFFFFFFF : 0x80FFFFFF);
        }
    }

    /// <summary>
    /// The resource needs a higher level: the item shows the level it opens at and reports nothing.
    /// </summary>
    public void ShowLock()
    {
        _block = true;
        if (_needLevel != null)
        {
            _needLevel.gameObject.SetActive(true);
        }

        if (_textLevel != null && Plant != null)
        {
            _textLevel.text = Plant.Required.NeedLevel.ToString();
        }
    }

    /// <summary>
    /// Shows the slot empty and blocks it.
    /// </summary>
    public void HideItem()
    {
        _block = true;
        _icon.gameObject.SetActive(false);
        if (_bkg != null)
        {
            _bkg.color = Helper.ColorFromInt64(0x80FFFFFF);
        }

        if (_needLevel != null)
        {
            _needLevel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// A copy beside this item (CraftNode drags the copy and leaves the button in place).
    /// </summary>
    public new SeedItem Clone()
    {
        return Clone<SeedItem>();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (_block) return;
        if (OnPress != null)
            OnPress(this);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (_block) return;
        if (OnDrag != null)
            OnDrag(this);
    }

    private void OnClickBtn()
    {
        if (_block) return;
        if (OnClick != null)
            OnClick(this);
    }
}
