/*
 * Shows the selected quest before it is played and starts it. OnStart binds the title,
 * description, portrait and sample task row. OnShow reads the quest selected in the quest system,
 * records its level and single-player mode in GameContext, and fills one pooled task row per
 * target listed in that level's data file. The start button spends one heart, hands the quest to
 * the quest system as the active one and loads the match-three scene, or opens the heart shop when
 * no hearts are left.
 */
using UnityEngine;
using UnityEngine.UI;

internal class QuestInfoWnd : GuiScreen
{
    private readonly System.Collections.Generic.List<QuestTaskItem> _pool = new System.Collections.Generic.List<QuestTaskItem>();
    private Text _name;
    private Text _desc;
    private Image _pers;
    private QuestTaskItem _sample;

    protected override void OnStart()
    {
        base.OnStart();
        _name = GetChild<Text>("txt_name");
        _desc = GetChild<Text>("txt_desc");
        _sample = GetChild<QuestTaskItem>("item");
        _pers = GetChild<Image>("pers");
    }

    public override void OnShow()
    {
        base.OnShow();
        // Without the quest system component there is no selected quest to show, so the screen
        // steps back at once.
        if (theGame.TheGame.GetComponent<Quests.QuestSystemManager>() == null)
        {
            Manager.MoveScreenBack(string.Empty);
            return;
        }

        var quest = theGame.TheGame.GetComponent<Quests.QuestSystemManager>().SelectQuest;
        GameContext.Level = quest.Level;
        GameContext.Mode = GameMode.Single;

        // The title is the chain name plus the quest's 1-based place and the chain length, e.g.
        // the third of five quests gives "Name 3/5".
        _name.text = utils.Lang.Get(quest.Chain.Localized.Name) + " " + (quest.Chain.Quests.IndexOf(quest) + 1) + "/" + quest.Chain.Quests.Count;
        _desc.text = utils.Lang.Get(quest.Localized.Desc);

        var param = ResStorage.GetJson("db/levels/" + GameContext.Level);
        var targets = param.GetArray("targets");
        // The pool grows or shrinks to exactly one row per target in the level data.
        Helper.ResizePool(_pool, _sample, targets.Count);
        for (var i = 0; i < targets.Count; i++)
        {
            _pool[i].Setup(targets[i]);
        }

        _pers.sprite = ResStorage.GetSprite(quest.Giver.Graphics.Model);
        ScreenManager.CurManager.gameObject.PlaySound(string.Empty, "popup_in");
    }

    protected override void OnBtnClick(string btn, ClickAction action)
    {
        if (btn == "btn_start")
        {
            ScreenManager.CurManager.gameObject.PlaySound(string.Empty, "popup_select");
            if (DataStorage.User.Hearts <= 0)
            {
                Manager.SwitchScreen("buy_heart");
                return;
            }

            if (theGame.TheGame.GetComponent<Quests.QuestSystemManager>() != null)
            {
                // SetActiveQuest reads SelectQuest before the next line clears it, so these three
                // steps keep this order.
                theGame.TheGame.GetComponent<Quests.QuestSystemManager>().SelectQuest.IsCompleted = false;
                theGame.TheGame.GetComponent<Quests.QuestSystemManager>().SetActiveQuest(theGame.TheGame.GetComponent<Quests.QuestSystemManager>().SelectQuest);
                theGame.TheGame.GetComponent<Quests.QuestSystemManager>().SelectQuest = null;
            }

            // The heart is spent only on this branch, after the empty check above, and is saved
            // before the scene load.
            DataStorage.User.Hearts--;
            DataStorage.User.SaveGame(false);
            ExchangeManager.Clean();
            ExchangeManagerView.Clean();
            Manager.MoveScreenBack(string.Empty);
            LoadingManager.LoadScene("m3_editor");
        }
        else
        {
            base.OnBtnClick(btn, action);
        }
    }
}
