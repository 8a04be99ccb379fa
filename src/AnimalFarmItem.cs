/*
 * Displays one animal slot, with its icon, owned count and level lock, and forwards drag, press
 * and click to the owner's optional callbacks unless the slot is blocked. Setup puts the slot back
 * into an unblocked, visible state each time it is called. ShowLock and HideItem then block it,
 * and the block only clears on the next Setup.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
 
class AnimalFarmItem : ExtMonoBeh
{
    private Image _icon;
    private Text _count;
    private Image _bkg;
    private Image _bkgCount;
    private Transform _needLevel;
    private Text _textLevel;

    private DbAnimal _animal;
    private bool _block;

    public UnityAction<AnimalFarmItem> OnDrag;
    public UnityAction<AnimalFarmItem> OnPress;
    public UnityAction<AnimalFarmItem> OnClick;

	// Use this for initialization
    private void Awake()
    {
        _icon = this.GetChild<Image>("icon");
        _count = this.GetChild<Text>("txt_count");
        _bkg = this.GetChild<Image>("fon");
        _bkgCount = this.GetChild<Image>("fon_num");
        _textLevel = this.GetChild<Text>("need_level_val");
        _needLevel = this.GetChild<Transform>("need_level");
        Button b = gameObject.GetComponent<Button>();
        if (b != null)
            b.onClick.AddListener(OnClickBtn);
    }
	
    public void Setup(DbAnimal animal)
    {
        _animal = animal;

        if (_needLevel != null)
        {
            _needLevel.gameObject.SetActive(false);
        }

        // These objects are re-activated here because HideItem may have deactivated them, so a
        // reused slot becomes visible again.
        _bkgCount.gameObject.SetActive(true);
        _icon.gameObject.SetActive(true);

        // A null animal gives an empty slot: the icon and count background are disabled, the text
        // is empty and the background gets a different tint from a filled slot.
        _icon.enabled = (_animal != null);
        _bkgCount.enabled = (_animal != null);
        _block = false;

        _icon.color = Helper.ColorFromInt64(0xFFFFFFFF);

        if (_animal != null)
        {
            _icon.sprite = ResStorage.GetSprite(_animal.Graphics.Icon);
            // The count shown is the user's current stock of this animal's id.
            _count.text = DataStorage.User.GetRes(_animal.Id).Val.ToString();
            if (_bkg != null)
                _bkg.color = Helper.ColorFromInt64(0xFFFFFFFF);
        }
        else
        {
            _count.text = string.Empty;
            if (_bkg != null)
                _bkg.color = Helper.ColorFromInt64(0x80FFFFFF);
        }
    }

    public void ShowLock()
    {
        if (_needLevel != null)
        {
            _needLevel.gameObject.SetActive(true);
        }

        // ShowLock keeps the icon and count visible but stops all three callbacks from firing.
        _block = true;
    }

    public void HideItem()
    {
        _block = true;
        _icon.gameObject.SetActive(false);
        _bkgCount.gameObject.SetActive(false);
        // Unlike Setup, this line does not check _bkg, so HideItem needs the "fon" child to be
        // present.
        _bkg.color = Helper.ColorFromInt64(0x80FFFFFF);
        if (_needLevel != null)
        {
            _needLevel.gameObject.SetActive(false);
        }
    }

    public DbAnimal Animal { get { return _animal; } }

    public void OnBeginDrag()
    {
        // A blocked slot ignores input, and an unassigned callback is simply skipped.
        if (_block) return;
        if (OnDrag != null)
            OnDrag(this);
    }

    public void OnTouchDown()
    {
        if (_block) return;
        if (OnPress != null)
            OnPress(this);
    }

    void OnClickBtn()
    {
        if (_block) return;
        if (OnClick != null)
            OnClick(this);
    }
}
