/*
 * Toggle entry in an editor palette. It holds an index into the M3Storage target or element
 * sprites and reports every toggle change through OnSelChange.
 */
using UnityEngine;
using UnityEngine.UI;
using utils;
using M3Storage;
using Lang = utils.Lang;
using Spine.Unity;
using UnityEngine.Events;

class EdtElement : ExtMonoBeh
{
	UnityEngine.UI.Image _icon;
	UnityEngine.UI.Toggle _toggle;
	int _content;

	public UnityAction<EdtElement> OnSelChange;

	void Awake()
	{
		_icon = GetChild<UnityEngine.UI.Image>("icon");
		_toggle = GetComponent<Toggle>();
		// The toggle is switched off before the listener is attached, so this initial state does
		// not fire OnSelChange.
		_toggle.isOn = false;
		_toggle.onValueChanged.AddListener(OnValueChange);
	}

	void OnValueChange(bool val)
	{
		OnSelChange(this);
	}

	public void Setup(int idx, bool targ)
	{
		_content = idx;
		// targ picks the Targets list, otherwise Elements. idx must be a valid index in the chosen
		// list.
		_icon.sprite = targ ? M3Storage.Storage.Targets[_content] : M3Storage.Storage.Elements[_content];
	}

	public bool IsOn
	{
		get { return _toggle.isOn;}
		set { _toggle.isOn = value; }
	}

	public int Content { get { return _content; }}
}
