/*
 * HUD counter for the "gold" resource. In Start it registers its image for effects and itself as
 * the "gold_bar" GUI component. Each frame it copies the stored value and rewrites the text.
 */
using UnityEngine;
using theGame;
using Gui;
using utils;
using UnityEngine.UI;

public class GoldItem : ExtMonoBeh, Gui.GuiComponent
{
	int _gold;
	GameObject _expEffect, _expEffectTrail;
	public Image ImageGold;
	public Text GoldValueText;

	bool _addNewExp = false;
	float _timeDisableAll = 0;

	void Start ()
	{
		_gold = DataStorage.User.GetRes("gold").Val;
		TheGame.GetComponent<ManagerGameElementsForEffect>().Add ("gold", new GameElementInformation(){ImagePtr = ImageGold});
		TheGame.GetComponent<GuiScene>().AddGuiComponent("gold_bar", this);
		SetData();
	}

    void Update () 
    {
		// The text is rewritten every frame, even when the value has not changed.
		CheckGold ();
    }

	public void Add(int count)
	{
		// The next Update overwrites this with the stored value, so the added amount shows for at
		// most one frame.
		_gold += count;
		SetData();
	}

	public void Init(int count)
	{
	}

	private void CheckGold()
	{
		int val = DataStorage.User.GetRes("gold").Val;
		
		if (val != _gold) {
			_gold = val;
		}

		SetData ();
	}

	void SetData()
	{
		GoldValueText.text = _gold.ToString();
	}

	public void Refresh()
	{
		_gold = DataStorage.User.GetRes("gold").Val;
		SetData();
	}

	public void ShowWindow()
	{
	}
}
