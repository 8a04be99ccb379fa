/*
 * Shows the active quest's rewards and grants them once on any button click. It then completes the
 * quest, goes back, counts a mission achievement and saves.
 */
using System.Collections.Generic;
using UnityEngine;

internal class LevelRewardWnd : GuiScreen
{
    private readonly List<ResItem> _pool = new List<ResItem>();
    private ResItem _sample;
    private bool _levelRewardComplete;
    private DbQuest _quest;
    protected override void OnStart()
    {
        base.OnStart();
        GetChild("item", out _sample);
    }

    public override void OnShow()
    {
        base.OnShow();
        // Reset on each showing so the rewards can be claimed again for the next quest.
        _levelRewardComplete = false;

        // Without a quest manager or an active quest there is nothing to show, so the screen backs
        // out at once.
        if (theGame.TheGame.GetComponent<Quests.QuestSystemManager>() == null ||
            theGame.TheGame.GetComponent<Quests.QuestSystemManager>().GetActiveQuest() == null)
        {
            Manager.MoveScreenBack("");
            return;
        }

        _quest = theGame.TheGame.GetComponent<Quests.QuestSystemManager>().GetActiveQuest();

        // Sizes the item pool to the reward count, so item i always shows reward i.
        Helper.ResizePool(_pool, _sample, _quest.Reward.Count, null);
        for (var i = 0; i < _quest.Reward.Count; i++)
        {
            var reward = _quest.Reward[i];
            _pool[i].Setup(reward.Id, reward.Val, false);
        }
    }

    protected override void OnBtnClick(string btn, ClickAction action)
    {
        // Only the first click claims; any later click, whatever the button, is ignored.
        if (_levelRewardComplete)
            return;

        _levelRewardComplete = true;

        for (var i = 0; i < _quest.Reward.Count; i++)
        {
            var reward = _quest.Reward[i];
            DataStorage.User.GainReward(reward.Id, reward.Val);

            // Each reward animation starts from its item's icon position and size on screen.
            var pos = _pool[i]._icon.rectTransform.position;
            var sizeDelta = _pool[i]._icon.rectTransform.sizeDelta;
            theGame.TheGame.GetComponent<Gui.GuiScene>().Gained(pos, sizeDelta, reward);
        }

        if (theGame.TheGame.GetComponent<Quests.QuestSystemManager>() != null &&
              theGame.TheGame.GetComponent<Quests.QuestSystemManager>().GetActiveQuest() != null)
            theGame.TheGame.GetComponent<Quests.QuestSystemManager>().SetActiveQuestComplete();

        Manager.MoveScreenBack("");
        DataStorage.User.IncAchiev(AchievType.Missions, null);
        DataStorage.User.SaveGame(false);
    }
}
