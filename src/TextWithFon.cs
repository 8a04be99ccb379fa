/*
 * Exposes a child Text's string as a property, preferring the child named txt_val and otherwise
 * using the first Text found.
 */
using UnityEngine;
using UnityEngine.UI;

internal class TextWithFon : ExtMonoBeh
{
	private Text _val;
	void Awake()
	{
		_val = GetChild<Text>("txt_val");
		if(_val == null)
			_val = GetComponentInChildren<Text>();
	}

	public string Text
	{
		get { return _val.text; }
		set {_val.text = value; }
	}
}
