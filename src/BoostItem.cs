/*
 * Two boost widgets. BoostItem shows a boost the user owns: it checks the stored count every
 * frame, swaps between the normal icon and the buy and disabled images, and reports a tap through
 * OnUse. BoostShopItem shows a bundle of a resource for sale, with its name, description, size and
 * price, and reports its buy button through OnBuy. Both find their child widgets in Awake, so
 * Setup must run after Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using utils;
using Spine.Unity;
using UnityEngine.Events;

public class BoostItem : ExtMonoBeh
{
	Image _icon;
	Image _select;
	Image _disable;
	Image _buy;
	Text _count;
	DbRes _boost;
	DbResParam _res;

	/// <summary>
	/// -1 makes the next Update redraw, unless the stored count is also -1.
	/// </summary>
	int _countVal = -1;

	public UnityAction<BoostItem> OnUse;

	void Awake()
	{
		_icon = GetChild<Image>("icon");
		_select = GetChild<Image>("select");
		_disable = GetChild<Image>("icon_disable");
		_buy = GetChild<Image>("ico_buy");
		_count = GetChild<Text>("txt_col");

		GetComponent<Button>().onClick.AddListener(() => 
		{
			// A tap reports only while unselected. The selection stays until UnSelect or Setup
			// clears it, so repeated taps do not fire OnUse again.
			if(!_select.enabled)
			{
				_select.enabled = true;
				if(OnUse != null)
					OnUse(this);
			}
		});
	}

	public void Setup(string boost)
	{
		_boost = DataStorage.User.GetRes(boost);
		// Resetting the cache makes the next Update redraw for the new boost, even when its count
		// equals the previous boost's.
		_countVal = -1;
		_res = DataStorage.Resources[boost];
		_icon.sprite = ResStorage.GetSprite(_res.Graphics.Icon);
		// The disabled sprite is the icon name with "2" appended, so icon "a" uses sprite "a2".
		_disable.sprite = ResStorage.GetSprite(_res.Graphics.Icon + "2");
		_select.enabled = false;
	}

	void Update()
	{
		// Widgets are rewritten only when the stored count changes.
		if(_boost == null || _countVal == _boost.Val) return;

		_countVal = _boost.Val;
		// A count of zero or less hides the number and the icon, and shows the buy and disabled
		// images instead.
		_count.text = _countVal > 0 ? _boost.Val.ToString() : string.Empty;
		_buy.enabled = _countVal <= 0;
		_disable.enabled = _countVal <= 0;
		_icon.enabled = _countVal > 0;
	}

	public DbResParam Res { get { return _res; }}

	public int Count
	{
		// This stays -1 from Setup until the next Update.
		get { return _countVal; }
	}

	public void UnSelect()
	{
		_select.enabled = false;	
	}
}

class BoostShopItem : ExtMonoBeh
{
	Text _name;
	Text _desc;
	Text _count;
	Text _price;
	Image _icon;
	DbResParam _res;
	int _num;
	
	public UnityAction<BoostShopItem> OnBuy;
	
	void Awake()
	{
		_icon = GetChild<Image>("icon");
		_name = GetChild<Text>("txt_name");
		_desc = GetChild<Text>("txt_desc");
		_count = GetChild<Text>("txt_col");
		_price = GetChild<Text>("txt_price");
		
		GetChild<Button>("btn_buy").onClick.AddListener(()=>{
			if(OnBuy != null) OnBuy(this);
		});
	}
	
	public void Setup(string id, int num)
	{
		_num = num;
		_res = DataStorage.Resources[id];
		_name.text = Lang.Get(_res.Localized.Name);
		_desc.text = Lang.Get(_res.Localized.Desc);
		// A bundle of 3 shows "x3". The price below is for the whole bundle.
		_count.text = "x" + _num;
		_price.text = _res.GetBuyPriceFor(_num).ToString();
		_icon.sprite = ResStorage.GetSprite(_res.Graphics.Icon + "3");
	}
	
	public DbResParam Res { get { return _res; }}
	
	public int Count
	{
		get { return _num; }
	}
}
