/*
 * Row for choosing how many units of a resource to sell. Setup starts the count at 1. Plus and
 * minus step it between 1 and the user's current stock, and each change recomputes the price as
 * count times unit sell value. Count and Res expose the choice to the caller.
 */
using UnityEngine;
using UnityEngine.UI;

   
    internal class SellResNode : ExtMonoBeh
    {
        private Text _name;
        private Text _price;
        private Text _count;
        private Image _priceIcon;
        private BtnIncrimentComponent _btnPlus;
        private BtnIncrimentComponent _btnMinus;
        private DbResParam _res;
        
        private int _countVal;
        private int _priceVal;

        private void Awake()
        {
            _name = GetChild<Text>("txt_name");
            _price = GetChild<Text>("txt_sell_price");
            _count = GetChild<Text>("txt_col");
            _priceIcon = GetChild<Image>("pic_money");
            _btnPlus = GetChild<BtnIncrimentComponent>("btn_plus");
            _btnMinus = GetChild<BtnIncrimentComponent>("btn_minus");
            _btnMinus.OnClickAction = () =>
            {
                DecCount();
            };
            _btnPlus.OnClickAction = () =>
            {
                IncCount();
            };
        }

        public void Setup(DbResParam res)
        {
            _res = res;
            _name.text = utils.Lang.Get(_res.Localized.Name);
            _priceIcon.sprite = ResStorage.GetSprite(_res.Trade.Sell.Cfg.Graphics.Icon);
            // The count starts at 1 even with zero in stock; in that case Refresh only hides the
            // plus button.
            _countVal = 1;
            Refresh();
        }

        public void IncCount()
        {
            // The upper bound is read live from the user's stock, so it tracks changes between
            // clicks.
            if (_countVal >= DataStorage.User.GetRes(_res.Id).Val)
                return;

            _countVal++;
            Refresh();
        }

        public void DecCount()
        {
            if (_countVal > 1)
            {
                _countVal--;
                Refresh();
            }
        }

        private void Refresh()
        {
            // For example, 3 units at a sell value of 15 gives 45.
            _priceVal = _countVal * _res.Trade.Sell.Val;
            _price.text = _priceVal.ToString();
            _count.text = _countVal.ToString();
            // Buttons hide at the bounds: minus at 1, and plus once the count reaches the stock.
            _btnMinus.Visible = (_countVal > 1);
            _btnPlus.Visible = (_countVal < DataStorage.User.GetRes(_res.Id).Val);
        }

        public int Count
        {
            get { return _countVal; }
        }

        public DbResParam Res
        {
            get { return _res; }
        }
    }
