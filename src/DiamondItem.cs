/*
 * HUD counter for the "diamond" resource. In Start it registers its image for effects and itself
 * as the "diamond_bar" GUI component. Each frame it redraws if the stored value differs from the
 * cached one.
 */
using UnityEngine;
using theGame;
using Gui;
using utils;
using UnityEngine.UI;

public class DiamondItem : ExtMonoBeh, Gui.GuiComponent
{
	int _diamond;
	GameObject _expEffect, _expEffectTrail;
	public Image ImageDiamond;
	public Text DiamondValueText;

	bool _addNewExp = false;
	float _timeDisableAll = 0;

	void Start ()
	{
		_diamond = DataStorage.User.GetRes("diamond").Val;
		TheGame.GetComponent<ManagerGameElementsForEffect>().Add ("diamond", new GameElementInformation(){ImagePtr = ImageDiamond});
		TheGame.GetComponent<GuiScene>().AddGuiComponent("diamond_bar", this);
		SetData();
	}

    void Update () 
    {
		if(_diamond != DataStorage.User.GetRes("diamond").Val)
			SetData();
    }

	public void Add(int count)
	{
		// SetData reloads the stored value whenever the text is assigned, so the added amount is
		// replaced by what is in storage.
		_diamond += count;
		SetData();
	}

	public void Init(int count)
	{
	}

	void SetData()
	{
		if(DiamondValueText != null)
		{
			_diamond = DataStorage.User.GetRes("diamond").Val;
			DiamondValueText.text = _diamond.ToString();
		}
	}

	public void Refresh()
	{
		_diamond = DataStorage.User.GetRes("diamond").Val;
		SetData();
	}

	public void ShowWindow()
	{
	}
}
