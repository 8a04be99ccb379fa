/*
 * Editor list entry that shows a level name, reports clicks through OnClickLevel, and marks
 * selection with its "sel" image.
 */
using UnityEngine;
using UnityEngine.UI;
using utils;
using M3Storage;
using Lang = utils.Lang;
using Spine.Unity;
using UnityEngine.Events;

class EdtLevel : ExtMonoBeh
{
	Text _name;
	Image _sel;

	public UnityAction<EdtLevel> OnClickLevel;

	void Awake()
	{
		_name = GetChild<Text>("Text");
		_sel = GetChild<Image>("sel");
		var boxBut = GetComponent<Button>();
		boxBut.onClick.AddListener(OnClick);
	}

	void OnClick()
	{
		OnClickLevel(this);
	}

	public void Setup(string n)
	{
		_name.text = n;
	}

	/// <summary>
	/// The name is read back from the label, so it is whatever Setup last wrote.
	/// </summary>
	public string LevelName { get { return _name.text; }}
	public bool Select { get { return _sel.enabled; } set { _sel.enabled = value; } }
}
