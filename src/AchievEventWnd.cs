/*
 * Shows a popup for one of the user's achievements, chosen by matching the screen's ShowTag
 * against achievement model ids when the screen is shown. It lights one of three tier badges, for
 * the first tier whose reward has not been taken. It also fills the description with that tier's
 * counter target. Any button click closes the screen and disables its buttons again.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using utils;

    internal class AchievEventWnd : GuiScreen
    {
        private Text _name;
        private Text _desc;
        private Image _icon;
        private Image _bronze;
        private Image _silver;
        private Image _gold;

        protected override void OnStart()
        {
            base.OnStart();
           _name = GetChild<Text>("txt_achiv_name");
            _desc = GetChild<Text>("txt_achiv_desc");
            _icon = GetChild<Image>("icon");
            _bronze = GetChild<Image>("bronze");
            _silver = GetChild<Image>("silver");
            _gold = GetChild<Image>("gold");
        }

        public override void OnShow()
        {
            base.OnShow();
            Debug.Log("Show window");
            SetAllButtonsValid(true);
            
            // If no achievement has this id, the screen steps back at once instead of showing
            // content.
            var a = DataStorage.User.Achievs.FirstOrDefault(
                x => x.Model.Id == ShowTag);
            if (a == null)
            {
                Manager.MoveScreenBack(string.Empty);
                return;
            }

            // All three badges are hidden first, so only the chosen tier stays visible when the
            // window is reused.
            _bronze.gameObject.SetActive(false);
            _silver.gameObject.SetActive(false);
            _gold.gameObject.SetActive(false);
                
            int reqVal;
            // Tiers are checked in order. With Rewarded = {true, false, false} the silver badge
            // shows and reqVal is States[1].Counter. Once bronze and silver are both rewarded,
            // gold is used whatever its own flag says.
            if (!a.Rewarded[0])
            {
                reqVal = a.Model.States[0].Counter;
                _bronze.gameObject.SetActive(true);
            }
            else if (!a.Rewarded[1])
            {
                reqVal = a.Model.States[1].Counter;
                _silver.gameObject.SetActive(true);
            }
            else
            {
                reqVal = a.Model.States[2].Counter;
                _gold.gameObject.SetActive(true);
            }

            _name.text = Lang.Get(a.Model.Localized.Name);
            // reqVal is passed as a format argument to the localized description.
            _desc.text = Lang.Get(a.Model.Localized.Desc, reqVal);
            _icon.sprite = ResStorage.GetSprite(a.Model.Graphics.Icon);
        }
        
        protected override void OnBtnClick(string btn, ClickAction action)
        {
            Manager.MoveScreenBack(string.Empty);
            SetAllButtonsValid(false);
        }
    }
