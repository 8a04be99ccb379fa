/*
 * Shows one match-3 task: the target icon and progress as "current/limit". It switches to the done
 * background once the limit is reached and plays a collect effect when progress is positive. Setup
 * reads targetType and count from JSON and must run after Awake.
 */
using UnityEngine;
using utils;
using UnityEngine.UI;
using Gui;
using Spine.Unity;
using M3Storage;

public class GameTaskItem : ExtMonoBeh
{
	#pragma warning disable 0649
	[SerializeField] GameObject _collectFx;
	#pragma warning restore 0649

	Image _icon;
	Text _val;
	Image _fon;
	Text _valDone;
	Image _fonDone;
	Animation _anim;
	Transform _self;

	string _format;
	int _target;
	int _limit;

	void Awake()
	{
		_icon = GetChild<Image>("icon");
		_val = GetChild<Text>("txt_col");
		_fon = GetChild<Image>("fon_not_done");
		_valDone = GetChild<Text>("txt_col_done");
		_fonDone = GetChild<Image>("fon_done");
		_anim = GetComponent<Animation>();
		_self = transform;
	}

	public void Setup(JSONNode data)
	{
		_target = data.GetInt("targetType", 0);
		_limit = data.GetInt("count", 0);
		// Target type 6 shows halved numbers with integer division. With a count of 10 the format
		// is "{0}/5", and a value of 7 shows as 3.
		_format = "{0}/" + (_target == 6 ? _limit / 2 : _limit);
		SetVal(0);
		_icon.sprite = M3Storage.Storage.Targets[_target];
	}

	public Targets Target { get { return (Targets)_target; }}

	public void SetVal(int val)
	{
		// Values are clamped to the limit. A task counts as complete at val >= limit, so a limit
		// of 0 is complete at once.
		if(val > _limit) val = _limit;
		IsComplete = val >= _limit;
		_fonDone.gameObject.SetActive(IsComplete);
		_fon.gameObject.SetActive(!IsComplete);
		if(IsComplete)
		{
			_valDone.text = string.Format(_format, _target == 6 ? _limit / 2 : _limit);
		}
		else
		{
			_val.text = string.Format(_format, _target == 6 ? val / 2 : val);
		}

		if(val > 0 && _collectFx != null)
		{
			_collectFx.SetActive(true);
			_anim.Play();
			// After 0.5 seconds the effect is hidden and the item's scale is reset to one.
			new TweenWait(0.5f, x => {
				_collectFx.SetActive(false);
				_self.localScale = Vector3.one;
			}, null).DoAlive();
		}
	}

	public bool IsComplete { get; private set; }
	public int Limit { get { return _limit; }}
}
