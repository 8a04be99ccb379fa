using UnityEngine;
using theGame;
using Gui;
using UnityEngine.UI;
using utils;

/// <summary>
/// Experience bar with progress text and a star effect when experience is added.
/// </summary>
public class ExpItem : ExtMonoBeh, Gui.GuiComponent
{
	int _expCur, _expCap, _level;
	GameObject _expEffect, _expEffectTrail;
	Image _expaBar;
	Text _expaVal;

	bool _addNewExp = false;
	float _timeDisableAll = 0;

	void Start ()
	{
		_expaBar = GetChild<Image>("pb_exp");
		_expaVal = GetChild<Text>("txt_exp_val");
		_expEffect = GetChild<RectTransform>("star_fx_end").gameObject;
		_expEffectTrail = GetChild<RectTransform>("star_fx_shleyf").gameObject;
		_expEffect.SetActive(false);
		_expEffectTrail.SetActive(false);
		_expCap = DataStorage.User.GetExpCap();
		_expCur = DataStorage.User.GetCurExpProgress();
		SetData();
	}

    void Update () 
    {
		// Reloads from storage whenever the stored progress differs from the cached value, unless a
		// level was gained: that one is shown when the next Add reaches the bar.
		if(_level >= DataStorage.User.Level && _expCur != DataStorage.User.GetCurExpProgress())
			SetData();

		if(_addNewExp == false)
			return;

		// The end effect is hidden 2 seconds after the last Add; each Add restarts that count.
		_timeDisableAll += Time.deltaTime;
		if (_timeDisableAll >= 2.0f) 
		{
			_addNewExp = false;
			_timeDisableAll = 0;
			_expEffect.SetActive(false);
		}
    }

	public void Add(int count)
	{
		_expCur += count;
		// Turning it off and on again restarts the effect even if it is already showing.
		_expEffect.SetActive(false);
		_expEffect.SetActive(true);
		_addNewExp = true;
		_timeDisableAll = 0;
		// On reaching the cap the extra experience carries over, e.g. 95 + 10 with cap 100 leaves
		// 5, except on the last level. A level gained since the bar was set counts as the cap reached.
		if(_expCur >= _expCap || _level < DataStorage.User.Level)
		{
			if(!DataStorage.User.IsLastLevel)
				_expCur -= _expCap;

			_expCap = DataStorage.User.GetExpCap();
			ScreenManager.CurManager.SwitchScreen("new_level");
			transform.PlaySound(string.Empty, "level_up");
		}

		// On the last level the bar stays full with no text.
		if(DataStorage.User.IsLastLevel){
			_expaVal.text = string.Empty;
			_expaBar.fillAmount = 1;
		}else SetData();
	}

	public void SetData()
	{
		_level = DataStorage.User.Level;
		_expCap = DataStorage.User.GetExpCap();
		_expCur = DataStorage.User.GetCurExpProgress();
		_expaVal.text = _expCur + "/" + _expCap;
		// A cap of 0 gives a fill of NaN or infinity.
		_expaBar.fillAmount = (float)_expCur / (float)_expCap;
	}

	public GameObject GetEffectTrail()
	{
		return _expEffectTrail;
	}

	public void Init(int count)
	{
	}

	public void Refresh()
	{
		_expCap = DataStorage.User.GetExpCap();
		_expCur = DataStorage.User.GetCurExpProgress();
		SetData();
	}

	public void ShowWindow()
	{
	}
}
