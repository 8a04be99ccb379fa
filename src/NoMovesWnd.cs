/*
 * Offers extra moves when a match-3 level runs out of them. On show it reloads the level's JSON,
 * lists each target with the progress GameWnd reports for it, and shows the move bonus, its price
 * and the portrait of the quest giver tied to the level. Buying goes through NotEnoughWnd and,
 * once paid, hands the moves to GameWnd; closing instead switches to the m3_end2 screen.
 */
using System.Collections.Generic;
using System.Linq;
using theGame;
using UnityEngine;
using UnityEngine.UI;
using utils;

internal class NoMovesWnd : GuiScreen
{
	[SerializeField]
	private Text _continueText;

	private Text _movesVal;

	private Text _price;

	private Image _pers;

	private GameTaskItem _sample;

	private readonly List<GameTaskItem> _pool = new List<GameTaskItem>();

	protected override void OnStart()
	{
		base.OnStart();
		_sample = GetChild<GameTaskItem>("item");
		_movesVal = GetChild<Text>("txt_col");
		_price = GetChild<Text>("txt_price");
		_pers = GetChild<Image>("pers");
	}

	public override void OnShow()
	{
		base.OnShow();
		// The path comes from GameContext.Level, and the targets are read in the same order as
		// GameWnd's task indices, since GetTaskVal(i) is paired by i.
		JSONNode lvl = ResStorage.GetJson("db/levels/" + GameContext.Level);
		JSONArray targets = lvl.GetArray("targets");
		GameWnd gameWnd = Manager.GetScreen<GameWnd>();
		Helper.ResizePool(_pool, _sample, targets.Count);
		for (int i = 0; i < targets.Count; i++)
		{
			_pool[i].Setup(targets[i]);
			_pool[i].SetVal(gameWnd.GetTaskVal(i));
		}
		_movesVal.text = "+" + DataStorage.Constants.Match3MovesCount;
		_price.text = DataStorage.Constants.Match3MovesPrice.Val.ToString();
		_continueText.text = Lang.Get("i_win_continue");
		string levelId = lvl.GetKey("id");
		// First throws if no quest uses this level id, so every level that can reach this window
		// needs a quest.
		DbQuest quest = DataStorage.Quests.Values.First((DbQuest x) => x.Level == levelId);
		_pers.sprite = ResStorage.GetSprite(quest.Giver.Graphics.Model);
	}

	protected override void OnBtnClick(string btn, ClickAction action)
	{
		if (btn == "btn_next")
		{
			BuyMoves();
			return;
		}
		if (btn == "btn_close" || btn == "btn_close_bkg")
		{
			Visible = false;
			Manager.SwitchScreen("m3_end2");
			return;
		}
		base.OnBtnClick(btn, action);
	}

	private void BuyMoves()
	{
		// ShowForPrice returns false when the user can afford the price. Otherwise it opens
		// another window and keeps BuyMoves as the callback, so the purchase runs again after the
		// missing resources are bought.
		if (!NotEnoughWnd.ShowForPrice(DataStorage.Constants.Match3MovesPrice, BuyMoves))
		{
			DataStorage.User.PayRes(DataStorage.Constants.Match3MovesPrice);
			DataStorage.User.SaveGame(false);
			Manager.GetScreen<GameWnd>().BuyMoves(DataStorage.Constants.Match3MovesCount);
			Manager.MoveScreenBack(string.Empty);
			TimeSendAnalytic.Send(AnaliticsCategory.match3, CmdNet.AnaliticModelBuyHearts.Get(GameContext.Level, 1, string.Empty, DataStorage.Constants.Match3MovesPrice.Val));
		}
	}
}
