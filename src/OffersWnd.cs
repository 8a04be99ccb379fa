/*
 * Shows one timed offer, set through SetOffer: its icon, its description and its resource list,
 * with a countdown that closes the window when the offer runs out. The resource rows reuse pooled
 * objects and clone the sample when more are needed. The next button leaves for the bank pack
 * screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CmdNet;
using theGame;
using UnityEngine;
using UnityEngine.UI;
using utils;

public class OffersWnd : GuiScreen
{
	[SerializeField]
	private List<GameObject> _pool = new List<GameObject>();

	[SerializeField]
	private RectTransform _iconsContainer;

	[SerializeField]
	private GameObject _iconSample;

	public BtnComponent BtnNext;

	public Text offerText;

	public Image offerIconImage;

	public Text offerTimerText;

	private long _time;

	private int _offerIndex;

	private DbOffers _offer;

	private void Update()
	{
		// Remaining time is the offer duration minus the time since the user's timer for this
		// offer started, e.g. duration 3600 with a timer set 600 earlier leaves 3000. _offerIndex
		// comes from OnShow's lookup in DataStorage.Offers.
		_time = _offer.Duration - (Helper.TimeStamp - DataStorage.User.OffersTimers[_offerIndex]);
		offerTimerText.text = Helper.GetReadableDeltaTime(_time, 2).ToString();
		if (_time <= 0)
		{
			Manager.MoveScreenBack(string.Empty);
		}
	}

	protected override void OnStart()
	{
		base.OnStart();
		BtnNext.OnClickAction = ShowOfferInShop;
		// Adds an OffersTimer to the game object only if it has none yet.
		if (TheGame.Instance.gameObject.GetComponent<OffersTimer>() == null)
		{
			TheGame.AddComponent<OffersTimer>();
		}
	}

	public override void OnShow()
	{
		base.OnShow();
		new CmdUniversalData();
		// Without an offer, OnShow stops here; SetOffer calls OnShow again after storing one.
		if (_offer == null)
		{
			return;
		}
		_offerIndex = DataStorage.Offers.FindIndex((DbOffers x) => x == _offer);
		offerIconImage.sprite = Resources.Load<Sprite>("icons/" + _offer.Graphics.Icon);
		offerText.text = Lang.Get(_offer.Localized.Desc);
		// All pooled rows are hidden first so leftovers from a longer previous offer stay hidden.
		for (int i = 0; i < _pool.Count; i++)
		{
			_pool[i].SetActive(value: false);
		}
		for (int i = 0; i < _offer.Resources.Count; i++)
		{
			if (_pool.Count <= i)
			{
				GameObject newItem = UnityEngine.Object.Instantiate(_iconSample, _iconsContainer);
				newItem.SetActive(value: true);
				newItem.GetComponentsInChildren<Image>().FirstOrDefault((Image x) => x.name == "icon").sprite = ResStorage.GetSprite(DataStorage.Resources[_offer.Resources[i].Id].Graphics.Icon);
				newItem.GetComponentInChildren<Text>().text = _offer.Resources[i].Val.ToString();
				_pool.Add(newItem);
				continue;
			}
			_pool[i].SetActive(value: true);
			_pool[i].GetComponentsInChildren<Image>().FirstOrDefault((Image x) => x.name == "icon").sprite = ResStorage.GetSprite(DataStorage.Resources[_offer.Resources[i].Id].Graphics.Icon);
			_pool[i].GetComponentInChildren<Text>().text = _offer.Resources[i].Val.ToString();
		}
		// The sample is hidden after cloning so it never shows as a row itself.
		_iconSample.SetActive(value: false);
	}

	public void SetOffer(DbOffers offer)
	{
		_offer = offer;
		OnShow();
	}

	private void ShowOfferInShop()
	{
		Manager.MoveScreenBack(string.Empty);
		Manager.SwitchScreen("bank pack");
	}
}
