using System.Collections.Generic;
using Quests;
using theGame;
using UnityEngine;

/// <summary>
/// Quest character that listens for quest list updates, keeps the first quest whose giver id equals
/// QuestGiverName, and shows its HUD only while such a quest exists. A click stores that quest as
/// the manager's selection and opens the "quest_info" screen.
/// </summary>
public class QuestGiver : MapObjView
{
    public string QuestGiverName = string.Empty;

    private DbQuest _dbQuest;
    private QuestGiverOverHud _questGiverOverHud;

    void Awake()
    {
        // The subscription happens only if the quest manager exists at Awake; otherwise this giver
        // never receives quests.
        if (theGame.TheGame.GetComponent<QuestSystemManager>() != null)
        {
            Debug.Log("registaration := " + QuestGiverName);
            theGame.TheGame.GetComponent<QuestSystemManager>().AddSubscribeQuestGiver(OnActionQuests);
        }

        _questGiverOverHud = this.GetChild<QuestGiverOverHud>("quest_giver_hud");
        gameObject.AddComponent<ThingViewLink>().View = this;
        AddFunc(MapObjType.Quest);
        CharManager.Add(this);
    }

    private void OnActionQuests(List<DbQuest> quests)
    {
        bool findQuestOnGiver = false;
        // The quest is cleared first, so an update with no matching quest hides the HUD and
        // disables clicks.
        _dbQuest = null;
        foreach (DbQuest dbQuest in quests)
        {
            if (dbQuest.Giver.Id != QuestGiverName)
            {
                continue;
            }

            _dbQuest = dbQuest;
            findQuestOnGiver = true;
            break;
        }

        ShowHUD(findQuestOnGiver);
        if (_dbQuest != null && _questGiverOverHud != null)
        {
            _questGiverOverHud.Setup(_dbQuest);
        }
    }


    // Update is called once per frame
    void Update()
    {
    }

    public void OnClickForQuest()
    {
        // Without a matching quest the click is ignored.
        if (_dbQuest == null)
        {
            return;
        }

        if (theGame.TheGame.GetComponent<QuestSystemManager>() != null)
        {
            theGame.TheGame.GetComponent<QuestSystemManager>().SelectQuest = _dbQuest;
        }

        ScreenManager.CurManager.SwitchScreen("quest_info");
    }

    void ShowHUD(bool active)
    {
        if (_questGiverOverHud != null)
            _questGiverOverHud.gameObject.SetActive(active);
    }
}
