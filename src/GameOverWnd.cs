/*
 * Game-over screen for the current level. On show it finds the quest whose level matches the
 * level's id and shows the quest giver's picture. Close returns to the farm. Restart spends one
 * heart and reloads the level in the game screen, or opens the heart shop when no hearts are left.
 */
using System.Linq;
using utils;
using UnityEngine.UI;
using SFX;

internal class GameOverWnd : GuiScreen
{
	private Image _pers;

	public GameOverWnd()
	{
	}

	protected override void OnStart()
	{
		base.OnStart();
		_pers = GetChild<Image>("pers");
	}

	public override void OnShow()
	{
		base.OnShow();
		JSONNode level = ResStorage.GetJson("db/levels/" + GameContext.Level);
		string lvlId = level.GetKey("id", string.Empty);
		// First throws if no quest uses this level.
		DbQuest dbQuest = DataStorage.Quests.Values.First((DbQuest x) => x.Level == lvlId);
		_pers.sprite = ResStorage.GetSprite(dbQuest.Giver.Graphics.Model);
	}

	protected override void OnBtnClick(string btn, ClickAction action)
	{
		if (btn == "btn_close" || btn == "btn_close_bkg")
		{
			LoadingManager.LoadScene("farm");
		}
		else if (btn == "btn_restart")
		{
			if (DataStorage.User.Hearts <= 0)
			{
				Manager.SwitchScreen("buy_heart");
			}
			else
			{
				LevelStats.Finish(false);
				DataStorage.User.Hearts--;
				DataStorage.User.SaveGame(false);
				JSONNode level = ResStorage.GetJson("db/levels/" + GameContext.Level);
				Manager.GetScreen<GameWnd>().LoadLevel(level);
				Manager.MoveScreenBack("game");
			}
		}
		else
		{
			base.OnBtnClick(btn, action);
		}
	}
}
