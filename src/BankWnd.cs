/*
 * Runs the bank screen as a horizontal carousel of BankItem cards that the player drags or jumps
 * through by tab, buying with diamonds or through in-app purchase. OnStart instantiates cards for
 * available, unused offers up to DataStorage.maxShowedOffers, collects the BankItem children into
 * _pool, and wires OnBuy and the tab buttons. OnShow drops used offers and lays the cards out
 * evenly from the first two cards' original positions, then jumps to the category named by
 * ShowTag. Each frame, Update plays a SetTab animation, follows a drag, or eases the nearest card
 * into the start slot. ScrollPos runs from 1 at the start slot to 0 at one card spacing away.
 */
using System;
using System.Collections.Generic;
using theGame;
using UnityEngine;
using UnityEngine.UI;
using SFX;

class BankWnd : GuiScreen
{
    [SerializeField]
    private BankItem _itemSample;
    [SerializeField]
    private RectTransform _content;
    /// <summary>
    /// Cards in layout order; after OnShow, card i sits i spacings from _startPos.
    /// </summary>
    private List<BankItem> _pool;
    private TouchCatcher _touch;
    private BankCategory _curCategory;
    /// <summary>
    /// True only while a press that began on _touch is still held.
    /// </summary>
    private bool _drag;
    /// <summary>
    /// Previous frame's pointer position, used to get the drag delta.
    /// </summary>
    private Vector3 _lastMousePos;
    /// <summary>
    /// _startPos and _nextPos are captured once, from the first two cards on the first OnShow.
    /// Their x difference is the spacing d used in every ScrollPos formula, so at least two cards
    /// must exist by then.
    /// </summary>
    private Vector3 _startPos;
    private Vector3 _nextPos;
    private HorizontalLayoutGroup _tabsGroup;
    private bool _inited;
    /// <summary>
    /// Counts offer cards created in OnStart, where it also enforces the cap, and is recounted in
    /// OnShow; a value of zero hides the offers tab.
    /// </summary>
    private int offersCount;
    /// <summary>
    /// Signed offset of the target card when SetTab was called. Its magnitude also sets the speed,
    /// so any jump takes about half a second: distance |x| at speed 2|x| per second.
    /// </summary>
    private float _deltaMovie;
    /// <summary>
    /// Distance still to travel in the current SetTab animation.
    /// </summary>
    private float _deltaMovieAbs;
    /// <summary>
    /// True while a SetTab animation plays; it blocks new SetTab calls and all drag or easing input
    /// in Update.
    /// </summary>
    private bool _movie;
    /// <summary>
    /// Highlight images; a tab lights when its index equals the category's integer value.
    /// </summary>
    private readonly Image[] _tabs = new Image[4];

    public override void OnShow()
    {
        base.OnShow();
        // The farm view is hidden while the bank is open, and OnHide shows it again.
        if(FarmContext.FarmVision != null)
        {
            FarmContext.FarmVision.OnHide();
        }

        // Drops cards whose offer has been used since the last show. FindIndex matches by
        // reference, and its index addresses UsedOffers, which runs parallel to
        // DataStorage.Offers.
        List<BankItem> removedItems = new List<BankItem>();
        for (int i = 0; i < _pool.Count; i++)
        {
            
            if (_pool[i].Offer != null)
            {
                int offerIndex = DataStorage.Offers.FindIndex(x => x == _pool[i].Offer);

                if (DataStorage.User.UsedOffers[offerIndex] == true)
                {
                    _pool[i].gameObject.SetActive(false);
                    removedItems.Add(_pool[i]);
                }
            }
            
        }
        _pool.RemoveAll(x => removedItems.Contains(x));

        // The slots are captured only on the first show, before any scrolling has moved the cards.
        if (_inited == false)
        {
            _inited = true;
            _startPos = _pool[0].Pos;
            _nextPos = _pool[1].Pos;
        }
        // Example: start x 0 and next x 600 place card i at 600*i, and only card 0 gets ScrollPos
        // 1.
        var delta = _nextPos - _startPos;
        for (int i = 0; i < _pool.Count; ++i)
        {
            _pool[i].Pos = _startPos + delta * i;
            _pool[i].ScrollPos = i > 0 ? 0 : 1;
            if (_pool[i].Offer != null)
            {
                _pool[i].gameObject.SetActive(!DataStorage.User.UsedOffers[_pool[i].index]);
            }
        }
        offersCount = _pool.FindAll(x => x.Offer != null).Count;
        // With no offer cards left, the offers tab's grandparent object is hidden.
        if (offersCount == 0)
        {
            _tabs[3].transform.parent.parent.gameObject.SetActive(false);
        }

        // Any other tag leaves the first card in the start slot.
        switch (this.ShowTag)
        {
            case "gold":
                this.PoolToCategory(BankCategory.Gold);
                break;

            case "vip":
                this.PoolToCategory(BankCategory.Vip);
                break;

            case "pack":
                this.PoolToCategory(BankCategory.Pack);
                break;
        }

        this._tabsGroup.gameObject.SetActive(false);
        this._tabsGroup.gameObject.SetActive(true);
        TimeSendAnalytic.Send(AnaliticsCategory.farm, CmdNet.AnaliticModelOpenBank.Get());
    }

    /// <summary>
    /// Jumps instantly so the first card of the category sits in the start slot, then recomputes
    /// ScrollPos. Example with d 600: a target at offset 1200 shifts every card by -1200, giving
    /// the target k 0 (ScrollPos 1) and its left neighbour k 1 (ScrollPos 0). If no card has the
    /// category, nothing moves.
    /// </summary>
    private void PoolToCategory(BankCategory cat = BankCategory.Real)
    {
        float startPosition = 0;
        for (int i = 0; i < this._pool.Count; ++i)
        {
            float x = this._pool[i].Pos.x - this._startPos.x;
            if (this._pool[i].Category == cat)
            {
                startPosition = x;
                break;
            }
        }

        var delta = new Vector3(startPosition, 0, 0);
        float d = _nextPos.x - _startPos.x;
        for (int i = 0; i < this._pool.Count; ++i)
        {
            this._pool[i].Pos -= delta;
            float k = Mathf.Abs(this._pool[i].Pos.x - this._startPos.x) / d;
            this._pool[i].ScrollPos = k < 1 ? 1 - k : 0;
        }
    }
    
    protected override void OnStart()
    {
        base.OnStart();

        // OffersTimer is added to TheGame only when it is not already there, so reopening the bank
        // does not add duplicates.
        if (TheGame.Instance.gameObject.GetComponent<theGame.OffersTimer>() == null)
        {
            TheGame.AddComponent<theGame.OffersTimer>();
        }

        _tabs[0] = this.GetChild<Image>("tab_pic0");
        _tabs[1] = this.GetChild<Image>("tab_pic1");
        _tabs[2] = this.GetChild<Image>("tab_pic2");
        _tabs[3] = this.GetChild<Image>("tab_pic3");

        for (int i = 0; i < DataStorage.Offers.Count; i++)
        {
            // An offer gets a card only when it is available and unused, and fewer than
            // maxShowedOffers offer cards exist.
            if (DataStorage.Offers[i].IsAvailable == true &&
                DataStorage.User.UsedOffers[i] == false &&
                offersCount < DataStorage.maxShowedOffers)
            {
                ++offersCount;
                GameObject go = Instantiate(_itemSample.gameObject, this._content);
                go.name = DataStorage.Offers[i].SetId;
                go.GetComponent<BankItem>().Awake();
            }
        }

        this._pool = new List<BankItem>();
        // Collected after the offer cards are instantiated, so they are included;
        // GetComponentsInChildren returns active children in hierarchy order.
        this._pool.AddRange(GetComponentsInChildren<BankItem>());
        this._touch = this.GetChild<TouchCatcher>("bank_gold");
        for (int index = 0; index < _pool.Count; ++index)
        {
            var item = this._pool[index];
            item.OnBuy += this.OnBuy;
        }

        // The diamond tab is also where a purchase lacking diamonds redirects, through
        // SetTab(Real).
        this.GetChild<BtnComponent>("diamond").OnClickAction = () =>
        {
            SetTab(BankCategory.Real);
        };
        this.GetChild<BtnComponent>("gold").OnClickAction = () => this.SetTab(BankCategory.Gold);
        this.GetChild<BtnComponent>("vip").OnClickAction = () => this.SetTab(BankCategory.Vip);
        this.GetChild<BtnComponent>("pack").OnClickAction = () => this.SetTab(BankCategory.Pack);
        this._tabsGroup = this.GetChild<HorizontalLayoutGroup>("tabs");

        if (offersCount == 0)
        {
            _tabs[3].transform.parent.parent.gameObject.SetActive(false);
        }
    }

    public override void OnHide()
    {
        base.OnHide();
        if (FarmContext.FarmVision != null)
        {
            FarmContext.FarmVision.OnShow();
        }
        TimeSendAnalytic.Send(AnaliticsCategory.farm, CmdNet.AnaliticModelCloseBank.Get());
    }

    /// <summary>
    /// Ignored while an animation plays. It records the first matching card's offset and starts the
    /// animation that UpdateMoveItems runs.
    /// </summary>
    private void SetTab(BankCategory cat)
    {
        if (this._movie)
        {
            return;
        }

        for (int index = 0; index < this._pool.Count; ++index)
        {
            float x = this._pool[index].Pos.x - this._startPos.x;
            if (this._pool[index].Category == cat)
            {
                this._deltaMovie = x;
                this._deltaMovieAbs = Math.Abs(x);
                break;
            }
        }

        this._movie = true;
    }

    /// <summary>
    /// Moves every card by the same step each frame until the remaining distance reaches zero. A
    /// positive offset means the target is to the right, so the cards move left.
    /// </summary>
    private void UpdateMoveItems()
    {
        float dt = Time.deltaTime * Math.Abs(this._deltaMovie) * 2;

        this._deltaMovieAbs -= dt;
        if (this._deltaMovieAbs <= 0)
        {
            dt -= this._deltaMovieAbs;
            this._movie = false;
        }

        float d = _nextPos.x - _startPos.x;
        for (int index = 0; index < this._pool.Count; ++index)
        {
            var delta = this._deltaMovie > 0 ? new Vector3(-dt, 0, 0) : new Vector3(dt, 0, 0);
            this._pool[index].Pos += delta;

            float k = Mathf.Abs(this._pool[index].Pos.x - this._startPos.x) / d;
            this._pool[index].ScrollPos = k < 1 ? 1 - k : 0;
        }

        // The swirl sound is started only when no other sound effect is playing.
        if (!SoundManager.IsSFXPlaying())
        {
            SoundManager.PlaySoundClip(string.Empty, "popup_swirl");
        }
    }

    /// <summary>
    /// Records the category and shows only the matching highlight image.
    /// </summary>
    private void SetCategory(BankCategory cat)
    {
        this._curCategory = cat;
        for (int index = 0; index < this._tabs.Length; ++index)
        {
            if (this._tabs[index] != null)
            {
                this._tabs[index].gameObject.SetActive(index == (int)_curCategory);
            }
        }
    }

    protected override void OnBtnClick(string btn, ClickAction action)
    {
        if (btn.StartsWith("btn_tab"))
        {
            // The number in the tab button name is cast directly to BankCategory.
            this.SetCategory((BankCategory)Helper.Parse(btn, -1));
        }
        else
        {
            base.OnBtnClick(btn, action);
        }
    }

    /// <summary>
    /// Each frame takes one of three modes: a running SetTab animation, a drag that follows the
    /// pointer, or easing the nearest card into the start slot.
    /// </summary>
    void Update()
    {
        if (this._movie)
        {
            this.UpdateMoveItems();
            return;
        }

        if (Input.GetMouseButtonDown(0))
        {
            if(_touch.IsDown())
            {
                this._drag = true;
                this._lastMousePos = Input.mousePosition;
            }
        }
        if (Input.GetMouseButton(0) == false)
        {
            this._drag = false;
        }
        if (this._drag)
        {
            float min = 100;
            // Horizontal pointer motion is doubled, and the vertical part is discarded.
            var delta = 2 * (Input.mousePosition - this._lastMousePos);
            delta.z = delta.y = 0;

            float d = _nextPos.x - _startPos.x;
            bool all = true;
            for (int index = 0; index < this._pool.Count; ++index)
            {
                this._pool[index].Pos += delta;

                float k = Mathf.Abs(this._pool[index].Pos.x - this._startPos.x) / d;
                this._pool[index].ScrollPos = k < 1 ? 1 - k : 0;
                // min starts at 100 so the first k wins, and the card closest to the start slot
                // sets the highlighted category.
                if (min > k)
                {
                    min = k;
                    this.SetCategory(this._pool[index].Category);
                }
                all = all && Helper.IsEqual(this._pool[index].ScrollPos, 0, 1e-3f);
            }
            // If every card ends up at least one spacing from the start slot (all ScrollPos near
            // 0), the move is undone. This stops a drag from pushing the whole row past the slot.
            if (all)
            {
                min = 100;
                for (int index = 0; index < this._pool.Count; ++index)
                {
                    this._pool[index].Pos -= delta;

                    float k = Mathf.Abs(this._pool[index].Pos.x - this._startPos.x) / d;
                    this._pool[index].ScrollPos = k < 1 ? 1 - k : 0;
                    if (min > k)
                    {
                        min = k;
                        this.SetCategory(this._pool[index].Category);
                    }
                }
            }
            this._lastMousePos = Input.mousePosition;
        }
        else
        {
            // On release, finds the card whose offset from the start slot is smallest in absolute
            // value and keeps its signed offset.
            float min = float.MaxValue;
            for (int index = 0; index < this._pool.Count; ++index)
            {
                float x = this._pool[index].Pos.x - this._startPos.x;
                if (Math.Abs(x) < Math.Abs(min))
                {
                    min = x;
                    this.SetCategory(this._pool[index].Category);
                }
            }

            // Each frame closes a 7*deltaTime fraction of that offset, about 11.7% at 60 fps, for
            // an exponential ease. Lerp clamps the factor, so it snaps in one frame at 7 fps or
            // below.
            min = Mathf.Lerp(0, min, 7 * Time.deltaTime);
            var delta = new Vector3(min, 0, 0);

            float d = _nextPos.x - _startPos.x;
            for (int index = 0; index < this._pool.Count; ++index)
            {
                this._pool[index].Pos -= delta;

                float k = Mathf.Abs(this._pool[index].Pos.x - this._startPos.x) / d;
                this._pool[index].ScrollPos = k < 1 ? 1 - k : 0;
            }
        }
    }

    /// <summary>
    /// Settles a purchase paid in game resources. For a donat card, the multiplier applies once,
    /// within Duration seconds of the card's timer, and is then flagged as used. Example: reward
    /// 100 with multiplier 1.5 grants 150, truncated by the int cast. Only the first cost and
    /// reward entries are used. For an offer, every resource is granted and the offer is marked
    /// used.
    /// </summary>
    private void Buy(BankItem item)
    {
        Debug.Log("--BUY--");
        float multiplier = 1f;
        if (item.donat != null)
        {
            long leftTime = item.donat.Duration - (Helper.TimeStamp - DataStorage.User.DonatsTimers[item.index]);
            if (leftTime > 0 && DataStorage.User.UsedDonats[item.index] == false)
            {
                multiplier = item.donat.Multiplier;
                DataStorage.User.UsedDonats[item.index] = true;
            }

            DataStorage.User.PayRes(item.Product.Cost.Res[0].Id, item.Product.Cost.Res[0].Val);
            DataStorage.User.GainReward(item.Product.Reward.Res[0].Id, (int)(item.Product.Reward.Res[0].Val * multiplier));
        }
        if (item.offer != null)
        {
            DataStorage.User.PayRes("diamond", item.Offer.Cost);
            foreach (var res in item.Offer.Resources)
            {
                DataStorage.User.GainReward(res.Id, res.Val);
            }
            DataStorage.User.UsedOffers[DataStorage.Offers.FindIndex(x => x == item.Offer)] = true;
        }

        DataStorage.User.SaveGame();
        TheGame.GetComponent<Gui.GuiScene>().Refresh();
        Manager.MoveScreenBack();
    }

    /// <summary>
    /// Pays the first cost entry and passes the VIP duration and price to BuyVip. It then saves and
    /// sends the price as "val:id" to analytics.
    /// </summary>
    private void BuyVip(BankItem item)
    {
        DataStorage.User.PayRes(item.Product.Cost.Res[0].Id, item.Product.Cost.Res[0].Val);
        DataStorage.User.BuyVip(item.Product.VipTime, item.Product.Cost.Res[0].Val);
        DataStorage.User.SaveGame();

        TimeSendAnalytic.Send(AnaliticsCategory.farm, CmdNet.AnaliticModelUserBuyRes.Get("Vip", item.Product.Cost.Res[0].Val + ":" + item.Product.Cost.Res[0].Id));
        Manager.MoveScreenBack();
    }

    /// <summary>
    /// Product and Offer are checked independently, so a card with both goes through both purchase
    /// paths.
    /// </summary>
    private void OnBuy(BankItem item)
    {
        if (item.Product != null)
        {
            this.BuyItem(item, item.Product);
        }
        if (item.Offer != null)
        {
            this.BuyItemOffer(item, item.Offer);
        }
    }
    /// <summary>
    /// Returns the first card whose product SKU matches, or null when none does.
    /// </summary>
    public BankItem GetItemForSku(string sku)
    {
        for (int i = 0; i < _pool.Count; i++)
        {
            if(_pool[i].Product.Sku == sku)
            {
                return _pool[i];
            }
        }
        return null;
    }
    /// <summary>
    /// A product with a cost is paid in game currency: the diamond balance is compared with the
    /// first cost entry. vip1 and vip2 take the VIP path, and a shortfall animates to the diamond
    /// tab. A product with no cost but a SKU shows the waiting screen and starts an in-app
    /// purchase.
    /// </summary>
    private void BuyItem(BankItem bank, DbDonat item)
    {
        Debug.Log("omfg := " + item.Cost);
        if (item.Cost != null)
        {
            Debug.Log("BUY1 cost := " + item.Cost.Res[0].Val + " sku := " + item.Sku);
            var gold = DataStorage.User.GetRes("diamond");
            if (item.Id == "vip1" || item.Id == "vip2")
            {
                if (gold.Val >= item.Cost.Res[0].Val)
                {
                    this.BuyVip(bank);
                }
                else
                {
                    this.SetTab(BankCategory.Real);
                }
            }
            else
            {
                if (gold.Val >= item.Cost.Res[0].Val)
                {
                    this.Buy(bank);
                }
                else
                {
                    this.SetTab(BankCategory.Real);
                }
            }
        }
        else if (!string.IsNullOrEmpty(item.Sku))
        {
            Manager.GetScreen("waiting_payment").Visible = true;
            DataLoader.Instance.InApp.InitiatePurchase(item.Sku);
        }
    }
    /// <summary>
    /// Same split for offers: a positive integer cost is paid in diamonds, otherwise a non-empty
    /// SKU starts an in-app purchase.
    /// </summary>
    private void BuyItemOffer(BankItem bank, DbOffers item)
    {
        Debug.Log("omfg := " + item.Cost);
        if (item.Cost > 0)
        {
            Debug.Log("BUY1 cost := " + item.Cost + " sku := " + item.Sku);
            var gold = DataStorage.User.GetRes("diamond");
            if (gold.Val >= item.Cost)
            {
                this.Buy(bank);
            }
            else
            {
                this.SetTab(BankCategory.Real);
            }
        }
        else if (!string.IsNullOrEmpty(item.Sku))
        {
            Manager.GetScreen("waiting_payment").Visible = true;
            DataLoader.Instance.InApp.InitiatePurchase(item.Sku);
        }
    }

    /// <summary>
    /// Removes the card from the pool, hides it, and reruns OnShow to lay out the remaining cards
    /// again.
    /// </summary>
    public void RemoveItem(BankItem item)
    {
        this._pool.Remove(item);
        item.gameObject.SetActive(false);
        this.OnShow();
    }
}
