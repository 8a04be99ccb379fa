/*
 * Shows the icon of a resource given to Setup, which must run after Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using utils;
using Spine.Unity;
using UnityEngine.Events;

class CraftOverHeadItem : ExtMonoBeh
{
	Image _icon;

	void Awake()
	{
		_icon = GetChild<Image>("icon");
	}

	public void Setup(DbResParam res)
	{
		_icon.sprite = ResStorage.GetSprite(res.Graphics.Icon);
	}
}
