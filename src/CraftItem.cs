/*
 * One crafting slot. Setup draws either a running or finished craft (icon, remaining time,
 * speed-up price, completion marks) or an empty slot, which may be free or for sale. Update
 * refreshes the time and the speed-up price each frame, but only on prefabs that have a speed-up
 * button. Most child widgets are optional per prefab, which is why they are null-checked. Taps go
 * out through OnClick, and speed-up presses through OnSpeedUp, gated by ScreenManager.ValidTouch.
 */
using UnityEngine;
using UnityEngine.UI;
using utils;
using System;
using Spine.Unity;
using UnityEngine.Events;

class CraftItem : ExtMonoBeh
{
	Image _icon;
	Image _buy;
	Text _price;
	Image _iconPrice;
	Text _empty;
	Image _progress;
	Image _completeBkg;
	Image _completeMark;
	Image _timeBkg;
	Text _time;
	ButtonAnims _speedUp;
	Text _priceSpeedUp;

	UserCraft _craft;

	public UnityAction<CraftItem> OnClick;
	public UnityAction OnSpeedUp;

	public UserCraft GetCraft() { return _craft; }

	public bool CraftIsReady()
	{
		// A craft is ready once its timer is at or before the current timestamp. An empty slot
		// also counts as ready.
		if (_craft != null)
			return ((int)(_craft.Timer - Helper.TimeStamp) <= 0);
		return true;
	}
	
	void Awake()
	{
		_icon = GetChild<Image>("icon");
		_buy = GetChild<Image>("buy");
		_price = GetChild<Text>("txt_price");
		_iconPrice = GetChild<Image>("icon_price");
		_empty = GetChild<Text>("empty");
		_progress = GetChild<Image>("progress");
		_timeBkg = GetChild<Image>("fon_timer");
		_speedUp = GetChild<ButtonAnims>("btn_speed_up");
		_priceSpeedUp = GetChild<Text>("txt_price_speedUp");
		_time = GetChild<Text>("txt_time");
		_completeBkg = GetChild<Image>("complete_bkg");
		_completeMark = GetChild<Image>("complete_mark");


		var but = GetChild<Button>("btn");

		if(but != null)
			but.onClick.AddListener(OnItemClick);

		if(_speedUp != null)
			_speedUp.onClick.AddListener(() => {
			if(ScreenManager.ValidTouch != null){
				// While touches are restricted, a press passes only if "btn_speed_up" is in the
				// allowed list. A press that passes is reported to FarmContext.
				if(ScreenManager.ValidTouch.IndexOf("btn_speed_up") == -1) return;
				FarmContext.OnValidTouchTouched("btn_speed_up");
			}
			OnSpeedUp();
		});
	}

	public Image GetIcon()
	{
		return _icon;
	}
	
	void OnItemClick()
	{
		if(OnClick != null) OnClick(this);
		// Unlike speed-up, this does not check the allowed list. It reports "btn" after OnClick
		// whenever a restriction is active.
		if(ScreenManager.ValidTouch != null){
			FarmContext.OnValidTouchTouched("btn");
		}
	}
	
	public void Setup(UserCraft craft, DbRes buyPrice)
	{
		_craft = craft;

		if(_craft != null)
		{
			// The remaining time is cast to int. Zero or less means the craft is finished.
			var time = (int)(_craft.Timer - Helper.TimeStamp);
			_icon.gameObject.SetActive(true);
			_icon.sprite = ResStorage.GetSprite(_craft.Model.Graphics.Icon);
			if(_timeBkg != null)
			{
				_timeBkg.gameObject.SetActive(time > 0);
				if(time > 0)
				{
					_time.text = Helper.GetReadableDeltaTime(time, 2);
					// The speed-up cost for the remaining time comes from the TimerCost table.
					_price.text = DataStorage.Constants.TimerCost.GetVal(time).ToString();
				}
			}
			if(_buy != null)
			{
				_buy.gameObject.SetActive(false);
				// This runs after the timer block, so on prefabs with a buy widget the price text
				// ends up empty.
				_price.text = string.Empty;
			}
			if(_empty != null)
			{
				_empty.gameObject.SetActive(false);
			}
			if(_progress != null)
			{
				// The progress bar shows only while the craft runs and the prefab has no speed-up
				// button. Prefabs with a progress bar are expected to also have both completion
				// images.
				_progress.gameObject.SetActive(time > 0 && _speedUp == null);
				_completeBkg.gameObject.SetActive(time <= 0);
				_completeMark.gameObject.SetActive(time <= 0);
			}
		}
		else
		{
			_icon.gameObject.SetActive(false);
			if(_empty != null)
			{
				// A price of 0 shows the empty label, and a positive price shows the buy widget
				// with the price and its currency icon.
				_empty.gameObject.SetActive(buyPrice.Val == 0);
			}
			if(_timeBkg != null)
			{
				_timeBkg.gameObject.SetActive(false);
			}
			if(_buy != null)
			{
				_buy.gameObject.SetActive(buyPrice.Val > 0);
				if(buyPrice.Val > 0)
				{
					_price.text = buyPrice.Val.ToString();
					_iconPrice.sprite = ResStorage.GetSprite(buyPrice.Cfg.Graphics.Icon);
				}
			}
			if(_progress != null)
			{
				_progress.gameObject.SetActive(false);
				_completeBkg.gameObject.SetActive(false);
				_completeMark.gameObject.SetActive(false);
			}
		}
	}

	void Update()
	{
		if(_speedUp != null && _craft != null)
		{
			if(_priceSpeedUp != null)
			{
				var time = (int)(_craft.Timer - Helper.TimeStamp);
				// Tutorial mode blanks the timer and shows a speed-up price of 0.
				_time.text = _isTutorial ? string.Empty : Helper.GetReadableDeltaTime(time, 2);
				_priceSpeedUp.text = string.Format(Lang.Get("i_price_speedUp"), _isTutorial ? 0 : DataStorage.Constants.TimerCost.GetVal(time));
			}
		}
	}

	public UserCraft Craft { get { return _craft; }}

	public bool CanBuy
	{
		get {
			// True only when Setup left the buy widget visible, meaning an empty slot with a
			// positive price.
			return _buy != null && _buy.gameObject.activeSelf;
		}
	}

	bool _isTutorial;
	public void SetTutorialMode(bool val)
	{
		_isTutorial = val;
	}
}
