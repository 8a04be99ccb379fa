/*
 * Configures one shop slot from static data. Awake matches the GameObject's name against a
 * donation entry by Prefub, or failing that an offer entry by SetId, and fills in the price,
 * reward, icon and optional info panel. Start and OnEnable show the first-purchase multiplier.
 * Update cycles the VIP texts, counts down the timers and asks BankWnd to remove an expired offer.
 * The index field set in Awake is shared with Start, OnEnable and Update as the position in
 * DataStorage.Donat or DataStorage.Offers, and into the user's parallel timer and used lists.
 */
using theGame;
using UnityEngine;
using UnityEngine.Events;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using System;
 
class BankItem : ExtMonoBeh
{
    [SerializeField]
    private GameObject _fx;
    [SerializeField]
    private Image _iconImage;
    [SerializeField]
    private Button _infoButton;
    [SerializeField]
    private Text _timerText;
    [SerializeField] 
    private RectTransform _discountFrame;
    [SerializeField] 
    private Text _discountText;

    [HideInInspector]
    public DbOffers offer;
    [HideInInspector]
    public DbDonat donat;
    /// <summary>
    /// Holds the position of donat in DataStorage.Donat, or of offer in DataStorage.Offers. It
    /// indexes the user's DonatsTimers and UsedDonats, or OffersTimers.
    /// </summary>
    [HideInInspector]
    public int index;


    [SerializeField]
    private Text _reward;
    [SerializeField]
    private Text _rewardNew;
    [SerializeField]
    private Image _gemIcon;
    private Text _price;

    private Transform _self;
    private MapPicContainer _mapPic;

    private Image _info;

    public UnityAction<BankItem> OnBuy;
    
    private GameObject _fon;
    private GameObject _btnInfo;

    private Text _txtVip;
    private int _curVipText;
    private int _vipIdx;
    private long _time;
    /// <summary>
    /// Seconds until the next VIP text swap. Awake sets it to 2.5 for VIP slot 1 and 5 otherwise,
    /// and every reload after a swap adds 5.
    /// </summary>
    private float _changeTextTimer = 5f;



    public BankItem()
    {

    }

    public void Awake()
    {
        // Objects whose name contains "Clone" skip all setup here, so their donat, offer and index
        // stay as assigned from outside.
        if (this.gameObject.name.Contains("Clone"))
        {
            return;
        }

        this._self = this.transform;
        this.donat = DataStorage.Donat.FirstOrDefault(x => x.Prefub == this.name);

        this._price = this.GetChild<Text>("txt_price");

        // When no donation matches, the slot falls back to an offer. If neither matches, Awake
        // returns early and the buy button is never wired.
        if (this.donat == null)
        {
            Debug.LogWarning("bank slot Name := " + this.name + ", not found");
            this.offer = DataStorage.Offers.FirstOrDefault(x => x.SetId == this.name);
            this.index = DataStorage.Offers.FindIndex(x => x == this.offer);
            if (this.offer == null)
            {
                Debug.LogError("offer slot Name := " + this.name + ", not found");
                return;
            }
        }

        if (this.donat != null)
        {
            if (this.donat.Reward != null)
            {
                this._reward.text = this.donat.Reward.Res[0].Val.ToString();;
            }
            this.index = DataStorage.Donat.FindIndex(x => x == this.donat);
            // A donation with a Cost is priced in a game resource. Otherwise the store product's
            // localized price is used, and "0.01 $" is shown when the store or the product is
            // unavailable.
            if (this.donat.Cost != null)
            {
                this._price.text = this.donat.Cost.Res[0].Val.ToString();
            }
            else
            {
                Product p = DataLoader.Instance.InApp == null ? null : DataLoader.Instance.InApp.products.WithID(donat.Sku);
                this._price.text = (p != null ? p.metadata.localizedPriceString : "0.01 $");
            }
        }
        else
        {
            // An offer with Cost 0 leaves the price text and gem icon as they were in the prefab.
            if (this.offer.Cost != 0)
            {
                this._price.text = this.offer.Cost.ToString();
                this._gemIcon.gameObject.SetActive(true);
            }

            this._reward.text = utils.Lang.Get(this.offer.Localized.Name);
            this._iconImage.sprite = Resources.Load<Sprite>("icons/" + this.offer.Graphics.Icon);
            if (this._infoButton != null)
            {
                this._infoButton.onClick.AddListener(() =>
                {
                    // The info button leaves the current screen and opens the offer window for
                    // this offer.
                    ScreenManager.CurManager.MoveScreenBack(string.Empty);
                    ScreenManager.CurManager.SwitchScreen("offer_window");
					ScreenManager.CurManager.GetScreen<OffersWnd>().SetOffer(this.offer);
                });
            }

            // An offer with a Sku is sold for real money. The gem icon is hidden and the store
            // price replaces any game-currency Cost set above.
            if (!string.IsNullOrEmpty(this.offer.Sku))
            {
                this._gemIcon.gameObject.SetActive(false);
                Product p = DataLoader.Instance.InApp == null ? null : DataLoader.Instance.InApp.products.WithID(this.offer.Sku);
                this._price.text = (p != null ? p.metadata.localizedPriceString : "0.01 $");
            }
        }

        this._mapPic = this.GetComponent<MapPicContainer>();
        this.GetChild<Button>("btn_buy").onClick.AddListener(this.OnBuyClick);
        this._info = this.GetChild<Image>("fon_info");
        // Only prefabs with a "fon_info" child get the info panel. btn_info shows the panel and
        // hides the effect and background, and btn_close_info restores them.
        if (this._info != null)
        {
            this._fon = this.GetChild<Image>("fon").gameObject;
            Button info = this.GetChild<Button>("btn_info");
            info.onClick.AddListener(() =>
                                     {
                                         this._info.gameObject.SetActive(true);
                                         this._fx.SetActive(false);
                                         this._fon.SetActive(false);
                                     });
            this._btnInfo = info.gameObject;
            info = this.GetChild<Button>("btn_close_info");
            info.onClick.AddListener(() =>
                                     {
                                         this._info.gameObject.SetActive(false);
                                         this._fx.SetActive(true);
                                         this._fon.SetActive(true);
                                     });

            this._txtVip = this.GetChild<Text>("txt_vip_1");
            // The VIP index comes from the object's name, with -1 passed as the fallback. It
            // selects both the text keys and the faster first swap for slot 1.
            this._vipIdx = Helper.Parse(this.name, -1);
            _changeTextTimer = _vipIdx == 1 ? 2.5f : 5f;
            this._curVipText = 1;
            if (offer == null)
                this.UpdateVipText();
        }
    }

    public void Start()
    {
        if (donat != null)
        {
            // The discount applies when the multiplier is positive and the user has not yet used
            // this donation. For example, a reward of 100 with a multiplier of 2 shows 100 and
            // 200, with the text "+100%".
            bool discount = donat.Multiplier > 0 && !DataStorage.User.UsedDonats[index];
            if (_discountFrame != null)
                _discountFrame.gameObject.SetActive(discount);
            if (_timerText != null)
                _timerText.gameObject.SetActive(discount);
            if (_reward != null)
                _reward.gameObject.SetActive(discount);
            if (discount)
            {
                _reward.text = donat.Reward.Res[0].Val.ToString();
                _rewardNew.text = (donat.Reward.Res[0].Val * donat.Multiplier).ToString();
                if (_discountText != null)
                {
                    _discountText.text = "+" + ((donat.Multiplier - 1)*100) + "%\n" + utils.Lang.Get("1st_purchase");
                }
            }
            else if (_rewardNew != null)
            {
                _rewardNew.text = donat.Reward.Res[0].Val.ToString();
            }
        }
    }

    public void OnEnable()
    {
        if (donat != null)
        {
            // OnEnable repeats only the text part of Start's discount setup, so the numbers
            // refresh when the slot is re-enabled. The visibility of the frame and timer is left
            // to Start and Update.
            bool discount = donat.Multiplier > 0 && !DataStorage.User.UsedDonats[index];
            if (discount)
            {
                _reward.text = donat.Reward.Res[0].Val.ToString();
                _rewardNew.text = (donat.Reward.Res[0].Val * donat.Multiplier).ToString();
                if (_discountText != null)
                {
                    _discountText.text = "+" + ((donat.Multiplier - 1)*100) + "%\n" + utils.Lang.Get("1st_purchase");
                }
            }
        }
    }

    private void OnBuyClick()
    {
        this.OnBuy(this);
    }

    public Vector3 Pos
    {
        get { return this._self.localPosition; }
        set { this._self.localPosition = value; }
    }

    public float ScrollPos
    {
        // Without a MapPicContainer, the getter returns a far-off position, -100000, instead of a
        // real one.
        get { return this._mapPic != null ? this._mapPic.Position : -100000f; }
        set
        {
            if (this._mapPic != null)
            {
                this._mapPic.Position = value;
                if (_btnInfo != null)
                {
                    // The info button is only shown near position 1. If the panel is open while
                    // the button is hidden, the panel is closed and the effect and background are
                    // restored.
                    _btnInfo.SetActive(Helper.IsEqual(value, 1f, 0.1f));
                    if (_info.gameObject.activeSelf && !_btnInfo.activeSelf)
                    {
                        _info.gameObject.SetActive(false);
                        _fx.SetActive(true);
                        _fon.SetActive(true);
                    }
                }

            }
        }
    }

    public BankCategory Category
    {
        // Any offer maps to Pack. Otherwise the donation category maps "diamond" to Real and
        // "gold" to Gold, and everything else, including a missing donation, maps to Vip.
        get
        {
            if (this.offer != null)
            {
                return BankCategory.Pack;
            }
            if (this.donat == null)
            {
                return BankCategory.Vip;
            }
            if (this.donat.Category == "diamond")
            {
                return BankCategory.Real;
            }
            if (this.donat.Category == "gold")
            {
                return BankCategory.Gold;
            }
            return BankCategory.Vip;
        }
    }

    public DbDonat Product
    {
        get
        {
            return this.donat;
        }
    }

    public DbOffers Offer
    {
        get
        {
            return this.offer;
        }
    }

    void UpdateVipText()
    {
        _txtVip.text = utils.Lang.Get("i_vip_desc_" + _vipIdx + "_" + _curVipText);
        // The counter cycles 1, 2, 3, 1: (3+1)%4 gives 0, which is bumped back to 1, so key suffix
        // 0 is never used.
        _curVipText = (_curVipText + 1)%4;
        if (_curVipText == 0)
            _curVipText = 1;

        _txtVip.gameObject.SetActive(false);
        _txtVip.gameObject.SetActive(true);
    }

    void Update()
    {
        if (_info != null)
        {
            // The countdown only runs for slots with an info panel. Adding 5 rather than resetting
            // keeps the frame overshoot, so -0.1 becomes 4.9.
            _changeTextTimer -= Time.deltaTime;
            if (_changeTextTimer < 0)
            {
                _changeTextTimer += 5;
                UpdateVipText();
            }
        }


        if (offer != null)
        {
            // Remaining time is the duration minus the time elapsed since the user's stored start.
            // For example, a duration of 3600 started 1000 seconds ago leaves 2600, and at zero or
            // below BankWnd removes this slot.
            _time = offer.Duration - (Helper.TimeStamp - DataStorage.User.OffersTimers[index]);
            _timerText.text = Helper.GetReadableDeltaTime(_time, 2).ToString();
            if (_time <= 0)
            {
                ScreenManager.CurManager.GetScreen<BankWnd>().RemoveItem(this);
            }
        }

        if (donat != null && _timerText != null)
        {
            _time = donat.Duration - (Helper.TimeStamp - DataStorage.User.DonatsTimers[index]);
            _timerText.text = Helper.GetReadableDeltaTime(_time, 2).ToString();
            // Once the timer expires or the donation has been used, the discount visuals are
            // hidden and _rewardNew reverts to the base reward. This repeats every frame from then
            // on.
            if (_time <= 0 || DataStorage.User.UsedDonats[index])
            {
                if (_timerText != null)
                    _timerText.gameObject.SetActive(false);
                if (_reward != null)
                    _reward.gameObject.SetActive(false);
                if (this._discountFrame != null)
                    this._discountFrame.gameObject.SetActive(false);
                _rewardNew.text = donat.Reward.Res[0].Val.ToString();
            }
        }
    }
}
