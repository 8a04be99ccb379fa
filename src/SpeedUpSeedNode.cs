/*
 * Panel offering to finish a running timer on a farm object for diamonds. Every frame it shows the
 * remaining time and prices it from the timer-cost table, and it hides once time runs out. The
 * speed-up button first asks NotEnoughWnd. If no window is shown, the purchase goes ahead
 * directly. A purchase pays diamonds, skips the object's time and saves the game. It then sends an
 * analytics event with a time value, the price and a model id.
 */
using UnityEngine;
using UnityEngine.UI;

    
    internal class SpeedUpSeedNode : ExtMonoBeh
    {
        private Text _name;
        private Text _price;
        private Text _time;
        private RectTransform _self;

        private int _priceVal;

        public FarmSelectable View
        {
            get; 
            private set;
        }

        private void Awake()
        {
            _self = GetComponent<RectTransform>();
            _name = GetChild<Text>("txt_name");
            _price = GetChild<Text>("txt_price");
            _time = GetChild<Text>("txt_time");
            var btn = GetChild<Button>("btn_speedup");
            btn.onClick.AddListener(OnSpeedUp);
        }

        private void DoBuy()
        {
            DbRes curDiamond = DataStorage.User.GetRes("diamond");
            // A positive price is also required, so a price of 0 buys nothing.
            if (curDiamond.Val >= _priceVal && _priceVal > 0)
            {                
                DataStorage.User.PayRes("diamond", _priceVal);
                View.SkipTime();
                DataStorage.User.SaveGame(false);
                CheckTutorial();
                int time = (int)(View.Timer - Helper.TimeStamp);
                string model = "none";
                // model stays "none" unless the avatar and its model both exist.
                if ((View != null) && (View.Avatar != null) && (View.Avatar.Model != null))
                {
                    model = View.Model.Id;
                }
                
                theGame.TimeSendAnalytic.Send(AnaliticsCategory.farm, CmdNet.AnaliticModelSpeedUpCraft.Get(time, _priceVal, model));
            }
        }

        private void DoHide()
        {
            Visible = false;
        }

        private void OnSpeedUp()
        {
            DbRes cur = DataStorage.User.GetRes("diamond");
            // A false result means no window was shown, so the purchase proceeds immediately.
            // Otherwise DoBuy and DoHide are handed to that window as callbacks.
            if (!NotEnoughWnd.ShowForPrice(DbRes.Create(cur.Id, _priceVal), DoBuy, DoHide))
            {
                DoBuy();
            }
        }

        public void Setup(FarmSelectable soil)
        {
            View = soil; 
           
            _name.text = utils.Lang.Get(View.GetName());
            FixedUpdate();
        }

        private void Update()
        {
            int seconds = View.LeftTime();
            if (seconds > 0)
            {
                _time.text = Helper.GetReadableDeltaTime(seconds, 2);
                // The price follows the remaining seconds and is refreshed every frame, so the
                // purchase uses the value from the latest frame.
                _priceVal = DataStorage.Constants.TimerCost.GetVal(seconds);
                _price.text = _priceVal.ToString();
            }
            else
            {
                Visible = false;
            }
        }

        private void FixedUpdate()
        {
            var visible = Helper.MoveGuiToWorld(_self, View.Position);
            if (visible)
            {
                // The bounds child is looked up on every tick while the panel is on screen.
                RectTransform rectBounds = GetChild<Image>("bounds").rectTransform;
                ((FarmContext)ScreenManager.CurManager).AdjustRect(rectBounds);
            }
        }

        private void CheckTutorial()
        {
        }
    }
