/*
 * Popup listing a craftable resource's recipe: name, description, craft time and one pooled item
 * per ingredient. Setup sizes the pool to the recipe count and fills each item with the ingredient
 * id and amount. Pos moves the popup on screen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using utils;

   
    internal class RecipePopup : ExtMonoBeh
    {
        private ResItem _sample;
        private Text _name;
        private Text _desc;
        private Text _time;
        private DbResParam _what;
        private readonly List<ResItem> _pool = new List<ResItem>();
        private Transform _self;

        private void Awake()
        {
            _sample = GetChild<ResItem>("item");
            _name = GetChild<Text>("txt_name");
            _desc = GetChild<Text>("txt_desc");
            _time = GetChild<Text>("txt_time");
            _self = transform;
        }

        public void Setup(DbResParam what)
        {
            // _self is still null when Awake has not run, so the popup is made visible before its
            // children are used.
            if (_self == null)
            {
                Visible = true;
            }
            _what = what;
            
            // The pool is resized before the loop so that _pool[i] exists for every recipe index.
            Helper.ResizePool(_pool, _sample, _what.Craft.Recipe.Count);
            _name.text= Lang.Get(_what.Localized.Name);
            _desc.text = Lang.Get(_what.Localized.Desc);
            _time.text = Helper.GetReadableDeltaTime(_what.Craft.Time, 2);
            for (int i = 0; i < _what.Craft.Recipe.Count; i++)
            {
                _pool[i].Setup(_what.Craft.Recipe[i].Id, _what.Craft.Recipe[i].Val, true);
            }
        }

        public Vector3 Pos
        {
            set { _self.position = value; }
        }
    }
