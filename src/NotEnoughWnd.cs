/*
 * Lets the user buy missing resources for diamonds. Callers use the static ShowForPrice overloads,
 * which compare the price with the user's stock, store the buy and hide callbacks in static fields
 * and open this screen with amount:id pairs. OnShow parses those pairs, totals the diamond price
 * and fills the item row. The buy button either grants the resources, charges diamonds and runs
 * the stored callback, or sends the user to the bank; OnHide reports the offer to analytics.
 */
using System;
using System.Collections.Generic;
using CmdNet;
using theGame;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using utils;

internal class NotEnoughWnd : GuiScreen
{
	private Text _price;

	private ResItem _sample;

	/// <summary>
	/// Total diamond cost of all listed resources, set in OnShow and reused by the buy check and
	/// both analytics events.
	/// </summary>
	private int _priceVal;

	/// <summary>
	/// Set when the buy button is pressed and reported in OnHide, so analytics can tell offers
	/// acted on from ones dismissed.
	/// </summary>
	private bool _clickForBuyRes;

	/// <summary>
	/// Comma-joined amount:id pairs of the offered resources, e.g. 2:a,5:b, used as the analytics
	/// label.
	/// </summary>
	private string _resources;

	private readonly List<ResItem> _pool = new List<ResItem>();

	private readonly List<DbRes> _res = new List<DbRes>(3);

	/// <summary>
	/// Static so ShowForPrice can set them before the screen instance shows; each is cleared after
	/// it runs and at the start of every ShowForPrice call.
	/// </summary>
	private static UnityAction _onBuy;

	private static UnityAction _onHide;

	protected override void OnStart()
	{
		base.OnStart();
		_price = GetChild<Text>("txt_buy_price");
		_sample = GetChild<ResItem>("item");
	}

	public override void OnShow()
	{
		base.OnShow();
		_res.Clear();
		// ShowTag carries the pairs that ShowForPrice appended to the screen name.
		DbRes.Parse(ShowTag, _res, true);
		Helper.ResizePool(_pool, _sample, _res.Count);
		_priceVal = 0;
		for (int i = 0; i < _res.Count; i++)
		{
			// Each resource's price comes from GetBuyPriceFor on its amount; the sum is what one
			// purchase costs.
			_priceVal += _res[i].GetBuyPriceFor(_res[i].Val);
			_pool[i].Setup(_res[i].Id, _res[i].Val);
		}
		_price.text = _priceVal.ToString();
		_clickForBuyRes = false;
		_resources = string.Empty;
		for (int j = 0; j < _res.Count; j++)
		{
			if (_resources.Length > 0)
			{
				_resources += ",";
			}
			NotEnoughWnd notEnoughWnd = this;
			string text = notEnoughWnd._resources;
			notEnoughWnd._resources = text + string.Empty + _res[j].Val + ":" + _res[j].Id;
		}
	}

	public override void OnHide()
	{
		base.OnHide();
		// isRealBuy only records whether the user held enough diamonds when the window closed.
		bool isRealBuy = DataStorage.User.GetRes("diamond").Val >= _priceVal;
		TimeSendAnalytic.Send(AnaliticsCategory.farm, AnaliticModelUserOfferBuyRes.Get(_resources, string.Empty + _priceVal + ":diamond", isRealBuy, _clickForBuyRes));
	}

	protected override void OnBtnClick(string btn, ClickAction action)
	{
		if (btn == "btn_buy")
		{
			_clickForBuyRes = true;
			if (DataStorage.User.GetRes("diamond").Val >= _priceVal)
			{
				for (int i = 0; i < _res.Count; i++)
				{
					// Resources are granted before the diamonds are paid and the game saved. The
					// screen closes before _onBuy runs, so a callback such as BuyMoves retries the
					// original purchase from the calling screen.
					DataStorage.User.GainReward(_res[i].Id, _res[i].Val);
				}
				DataStorage.User.PayRes("diamond", _priceVal);
				DataStorage.User.SaveGame(false);
				Manager.MoveScreenBack(string.Empty);
				if (_onBuy != null)
				{
					// Cleared after the call so a later purchase cannot replay it.
					_onBuy();
					_onBuy = null;
				}
				TimeSendAnalytic.Send(AnaliticsCategory.farm, AnaliticModelUserBuyRes.Get(_resources, string.Empty + _priceVal + ":diamond"));
			}
			else
			{
				Debug.Log("open shop");
				Manager.MoveScreenBack(string.Empty);
				if (_onHide != null)
				{
					_onHide();
					_onHide = null;
				}
				Manager.SwitchScreen("bank real");
			}
		}
		else
		{
			base.OnBtnClick(btn, action);
		}
	}

	/// <summary>
	/// Returns false when the user already holds price.Val of the resource, telling the caller to
	/// pay by itself; true means a window opened instead. Example: price 10 with 4 held opens
	/// not_enough 6:id. A shortfall in real currency opens the bank instead.
	/// </summary>
	public static bool ShowForPrice(DbRes price, UnityAction onBuy, UnityAction onHide = null)
	{
		Debug.Log("show price 1");
		_onBuy = null;
		_onHide = null;
		DbRes user = DataStorage.User.GetRes(price.Id);
		if (user.Val < price.Val)
		{
			if (price.IsReal)
			{
				Debug.Log("open shop");
				if (onHide != null)
				{
					onHide();
				}
				ScreenManager.CurManager.SwitchScreen("bank real");
				return true;
			}
			_onBuy = onBuy;
			_onHide = onHide;
			ScreenManager.CurManager.SwitchScreen("not_enough " + (price.Val - user.Val) + ":" + price.Id);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Collects every non-real shortfall into one tag, e.g. prices 5 and 8 against stocks 5 and 3
	/// give only 5:id for the second; returns false when nothing is short.
	/// </summary>
	public static bool ShowForPrice(List<DbRes> price, UnityAction onBuy, UnityAction onHide = null)
	{
		Debug.Log("show price 2");
		_onBuy = null;
		_onHide = null;
		string buffer = string.Empty;
		for (int i = 0; i < price.Count; i++)
		{
			DbRes user = DataStorage.User.GetRes(price[i].Id);
			if (user.Val < price[i].Val)
			{
				// Any short real-currency item stops at once, opens the bank, and returns true.
				if (price[i].IsReal)
				{
					Debug.Log("open shop");
					if (onHide != null)
					{
						onHide();
					}
					ScreenManager.CurManager.SwitchScreen("bank real");
					return true;
				}
				if (buffer.Length > 0)
				{
					buffer += ",";
				}
				buffer = buffer + (price[i].Val - user.Val) + ":" + price[i].Id;
			}
		}
		if (!string.IsNullOrEmpty(buffer))
		{
			_onBuy = onBuy;
			_onHide = onHide;
			ScreenManager.CurManager.SwitchScreen("not_enough " + buffer);
			return true;
		}
		return false;
	}
}
