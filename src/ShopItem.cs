using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using utils;

/// <summary>
/// A building or decoration in the shop carousel: name, icon, the price of the next one, how many
/// the player owns of the level's limit, and the level it opens at while locked. "btn_buy" reports
/// a purchase only while the object is open and under the limit. The carousel moves it by Pos and
/// scales it by ScrollPos (1 in the centre, 0 one place away).
/// </summary>
internal class ShopItem : ExtMonoBeh
{
    /// <summary>
    /// Scale of an item one place or more away from the centre.
    /// </summary>
    private const float SideScale = 0.75f;

    private Text _name;
    private Image _icon;
    private Text _price;
    private Image _iconPrice;
    private Text _count;
    private Transform _needLevel;
    private Text _textLevel;
    private Button _buy;
    private float _scrollPos;
    private bool _canBuy;

    public UnityAction<ShopItem> OnBuy;

    public DbMapObj Model { get; private set; }

    private void Awake()
    {
        _name = Helper.GetChild<Text>(gameObject, "txt_name");
        _icon = Helper.GetChild<Image>(gameObject, "icon");
        _price = Helper.GetChild<Text>(gameObject, "txt_price");
        _iconPrice = Helper.GetChild<Image>(gameObject, "icon_price");
        _count = Helper.GetChild<Text>(gameObject, "txt_count");
        _needLevel = Helper.GetChild<Transform>(gameObject, "need_level");
        _textLevel = Helper.GetChild<Text>(gameObject, "need_level_val");
        _buy = Helper.GetChild<Button>(gameObject, "btn_buy");
        _buy.onClick.AddListener(OnClickBuy);
    }

    public void Setup(DbMapObj model)
    {
        Model = model;
        int level = DataStorage.User.Level;
        int owned = DataStorage.User.CountMapObjects(model);
        int limit = model.Store.GetLimit(level);
        bool locked = model.Required.NeedLevel > level;
        _canBuy = !locked && owned < limit;

        _name.text = Lang.Get(model.Localized.Name);
        _icon.sprite = ResStorage.GetSprite(model.Graphics.Icon);
        // The price grows with the number already owned.
        DbRes price = model.Store.GetPriceFor(owned);
        _price.text = price.Val.ToString();
        _iconPrice.sprite = ResStorage.GetSprite(price.Cfg.Graphics.Icon);
        _count.text = owned + "/" + limit;
        _needLevel.gameObject.SetActive(locked);
        _textLevel.text = model.Required.NeedLevel.ToString();
        _buy.interactable = _canBuy;
    }

    public Vector3 Pos
    {
        get { return transform.localPosition; }
        set { transform.localPosition = value; }
    }

    public float ScrollPos
    {
        get { return _scrollPos; }
        set
        {
            _scrollPos = value;
            float scale = SideScale + (1f - SideScale) * value;
            transform.localScale = new Vector3(scale, scale, 1f);
        }
    }

    private void OnClickBuy()
    {
        if (_canBuy && OnBuy != null)
        {
            OnBuy(this);
        }
    }
}
