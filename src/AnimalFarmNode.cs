/*
 * Shows a buy-one-more-animal badge over a farm corral and handles its purchase. Setup takes the
 * corral's view, pulls the corral data and the animal kind it farms, and calls Refresh. Refresh
 * picks the price of the next slot and shows either the coin button or the gem button with that
 * price. A click on either button runs BuyAnimal, which may open a not-enough-resources window
 * before DoBuy pays, adds the animal and refreshes. FixedUpdate keeps the badge pinned over the
 * corral's centre.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using utils;

class AnimalFarmNode : ExtMonoBeh
{
    private RectTransform _self;
    
    
    [SerializeField]
    private Text _countAnimals;

    
    //prices
    [SerializeField]
    private Text _priceCoins;
    [SerializeField]
    private Text price_jems;
    
    [SerializeField]
    private ButtonAnims _purchaseCoinsButton; 
    [SerializeField]
    private ButtonAnims _purchaseJemsButton; 

    public AnimalFarm View { get; private set; }   
    
    
    /// <summary>
    /// Set by Setup; Refresh, BuyAnimal and DoBuy all read the corral through this, so none of them
    /// may run before Setup.
    /// </summary>
    private DbMapObj _model;    
    private DbAnimal _farmingAnimal;
    private DbAnimalCorral _animalCorralFarm;
    private DbMapObjAvatar _avatar;
    
    private bool _isDraged;
    
    
    
    [SerializeField]
    private Image _animalIcon;
    
 
    /// <summary>
    /// Both buttons lead to the same handler; which price applies is decided later from the current
    /// slot, not from the button pressed.
    /// </summary>
    void OnEnable()
    {
        _purchaseCoinsButton.onClick.AddListener(OnItemClick);
        _purchaseJemsButton.onClick.AddListener(OnItemClick);
    }

    void OnDisable()
    {
        // RemoveAllListeners also drops any listener that other code added to these buttons.
        _purchaseCoinsButton.onClick.RemoveAllListeners();
        _purchaseJemsButton.onClick.RemoveAllListeners();
    }
    /// <summary>
    /// Awake runs before OnEnable, so the buttons found here are the ones OnEnable subscribes to;
    /// these lookups replace any references assigned in the inspector.
    /// </summary>
    void Awake()
    {
        _purchaseCoinsButton = this.GetChild<ButtonAnims>("btn_buy_coin");
        _purchaseJemsButton = this.GetChild<ButtonAnims>("btn_buy_jem");
        
        _animalIcon = this.GetChild<Image>("icon");
        _countAnimals = this.GetChild<Text>("txt_col");
    }

    void Start()
    {
        // FixedUpdate needs _self and skips work until Setup has given it a View.
        _self = GetComponent<RectTransform>();
    }

    private void OnItemClick()
    {
        BuyAnimal();
    }
  
    /// <summary>
    /// Call order matters: View must be set before Refresh, which counts animals through it.
    /// </summary>
    public void Setup(AnimalFarm view)
    {
        _avatar = view.Avatar;
        View = view;
        _model = view.Avatar.Model;

        _animalCorralFarm = _model.AnimalCorral;
        _farmingAnimal = _animalCorralFarm.GetAnimal();
        
        Refresh();
    }

    private void Refresh()
    {
        // The slot index is the current animal count, clamped to the last slot. With
        // FreeSlotsCount 5, two animals give slot 2, and five animals give slot 4. SlotPrice needs
        // at least FreeSlotsCount entries.
        var curSlot = View.GetAnimalsCount() < _animalCorralFarm.FreeSlotsCount ? View.GetAnimalsCount() : _animalCorralFarm.FreeSlotsCount - 1; 
       
        var currentPriceIsCoins = _animalCorralFarm.SlotPrice[curSlot].IsGold;
        var currentPriceIsJems = _animalCorralFarm.SlotPrice[curSlot].IsReal;
        var priceVal = _animalCorralFarm.SlotPrice[curSlot].Val;
  
        // If the price is neither gold nor real, neither branch runs: the buttons keep their
        // earlier visibility and the price text is not updated.
        ButtonAnims currentHens = null;
        if (currentPriceIsCoins)
        {
            _purchaseCoinsButton.gameObject.SetActive(true);
            _purchaseJemsButton.gameObject.SetActive(false);
            currentHens = _purchaseCoinsButton;
        }
        else if (currentPriceIsJems)
        { 
            _purchaseCoinsButton.gameObject.SetActive(false);
            _purchaseJemsButton.gameObject.SetActive(true);
            currentHens = _purchaseJemsButton;
        }

        if (currentHens != null)
        { 
            // ExtMonoBeh is added when it is missing, so that its GetChild can find the price
            // label under the active button; the same field then holds the coin or the gem label.
            var ext = currentHens.gameObject.GetComponent<ExtMonoBeh>();
            if (ext == null)
            {
                ext = currentHens.gameObject.AddComponent<ExtMonoBeh>();
            }
            _priceCoins = ext.GetChild<Text>("txt_price");
            _priceCoins.text = string.Format("{0}", priceVal);
        }

        // The localized format gets the current animal count and FreeSlotsCount as arguments 0 and
        // 1.
        _countAnimals.text = string.Format(Lang.Get("i_key_buy"), View.GetAnimalsCount(), _animalCorralFarm.FreeSlotsCount);
    }

    private void BuyAnimal()
    {
        var curSlot = View.GetAnimalsCount() < _animalCorralFarm.FreeSlotsCount ? View.GetAnimalsCount() : _animalCorralFarm.FreeSlotsCount - 1;        
        var currentPrice = _animalCorralFarm.SlotPrice[curSlot];

        // When ShowForPrice returns false, the purchase goes ahead at once; otherwise DoBuy and
        // HideC are handed to it as callbacks.
        if (!NotEnoughWnd.ShowForPrice(currentPrice, DoBuy, HideC))
        {
            DoBuy();
        }

    }

    void HideC()
    {
        Visible = false;
    }

    void DoBuy()
    {
        // The slot and price are worked out again here because DoBuy can also run later, as a
        // callback from the not-enough window.
        var curSlot = View.GetAnimalsCount() < _animalCorralFarm.FreeSlotsCount ? View.GetAnimalsCount() : _animalCorralFarm.FreeSlotsCount - 1;        
        var currentPrice = _animalCorralFarm.SlotPrice[curSlot];
        
        // Payment comes before the animal is added, and Refresh runs after both, so the badge
        // shows the price of the next slot.
        DataStorage.User.PayRes(currentPrice);
        View.AddAnimalToFarm(_farmingAnimal);
        _avatar.Slots++;
        
        Refresh();
        Visible = false;        
    }
    
    
    void Update()
    {
    }

    private void RunCraft(DbAnimal res)
    {
    }
    
    void FixedUpdate()
    {
        if (View == null)
            return;
        // The bounds rect is adjusted only when MoveGuiToWorld reports a valid placement; the cast
        // requires the current screen manager to be a FarmContext.
        bool valid = Helper.MoveGuiToWorld(_self, View.CenterPosition);
        if (valid)
        {
            var rect = GetChild<Image>("bounds").rectTransform;
            ((FarmContext)ScreenManager.CurManager).AdjustRect(rect);
        }
    }
}
