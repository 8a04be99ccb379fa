/*
 * Tracks one match-3 level attempt for analytics and stores the open attempt in PlayerPrefs so
 * that it outlives a crash. Setup stores the level JSON and creates empty records. Start fills
 * them from the user and the level, sends a "start" event, increases the stored match number and
 * saves. DoMove, UpdateTasks, BuyMoves, UseBoost and BuyBoost update the progress record and save
 * it again. Finish or Exit sends the final record and clears the save. On a later launch,
 * CheckSave reports a save that was never cleared as an exit. Every public method except CheckSave
 * does nothing while _progress is null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using utils;

/// <summary>
/// step holds madeSteps at the moment of the use or purchase, meaning the number of moves made
/// before it.
/// </summary>
[Serializable] class UseBusterData { public string bustId; public int step; }
[Serializable] class BuyBusterData { public string bustId; public int step; }

/// <summary>
/// complete holds one running count per move made, where the last entry is the count for the
/// current move.
/// </summary>
[Serializable]
class TargetStat
{
    public int targetType = 0;
    public int needCounter = 0;
    public List<int> complete = new List<int>();
}

[Serializable] class LevelProgressData
{
    public string eventType;
    public long date;
    public int playerId;//(id игрока)
    public int uniqueId;//(id пользователя в бд)
    public int matchNumber;//(тут будет от 1 до бесконечности , просто будет считаться количество сделанных попыток прохождения(матчей) пользователем для того чтобы пользователя сразу определять)
    public string missionId;//(для квестов)
    public string questId;
    public int missionVersion;//(если будем миссии менять, то добавим версию задания для расширяемости)
    public int conditionSteps; // (количество ходов доступных для совершения)
    public int madeSteps;//(сколько сделал ходов)
    public int leftSteps;//(сколько осталось)
    public List<UseBusterData> usedBusters;
    public List<BuyBusterData> buyBusters;
    public TargetStat target1;
    public TargetStat target2;
    public string platform;
    public string deviceModel;
}

/// <summary>
/// The start event has its own class with eventType fixed to "start". LevelProgressData.eventType
/// is set only in Finish and Exit, so the progress saved during a match has no eventType.
/// </summary>
[Serializable] class LevelStartData
{
    public string eventType = "start";
    public long date;
    public int playerId;
    public int uniqueId;
    public int matchNumber;
    public string questId;
    public string missionId;
    public int missionVersion;
    public string platform;
    public string deviceModel;
}

static class LevelStats
{
    static JSONNode _level;
    static LevelProgressData _progress;
    static LevelStartData _start;
    /// <summary>
    /// After Reset, every call that checks _progress does nothing until Setup runs again.
    /// </summary>
    public static void Reset()
    {
        _level = null;
        _progress = null;
    }
    /// <summary>
    /// Must run before Start. Start reads _level without checking it and assumes _start is not
    /// null.
    /// </summary>
    public static void Setup(JSONNode level)
    {
        _level = level;
        _progress = new LevelProgressData();
        _start = new LevelStartData();
    }
    public static void Start()
    {
        if (_progress == null) return;
        DbQuest quest = null;
        if (theGame.TheGame.GetComponent<Quests.QuestSystemManager>() != null)
        {
            quest = theGame.TheGame.GetComponent<Quests.QuestSystemManager>().GetActiveQuest();
        }
        _progress.date = Helper.TimeStamp;
        _progress.playerId = DataStorage.User.UserId;
        _progress.uniqueId = DataStorage.User.GetUniqueId();
        _progress.matchNumber = DataStorage.User.MatchNumber;
        // questId is the chain id and the quest's 1-based position in the chain, for example chain
        // "c" and its third quest give "c_3". It is "unknown" when there is no QuestSystemManager
        // or no active quest.
        _progress.questId = quest != null ? quest.Chain.Id + "_" + (quest.Chain.Quests.IndexOf(quest) + 1) : "unknown";
        _progress.missionId = _level.GetKey("id", String.Empty);
        _progress.missionVersion = 1;
        // A level without a "steps" key counts as 100 available moves.
        _progress.conditionSteps = _level.GetInt("steps", 100);
        _progress.madeSteps = 0;
        _progress.leftSteps = _progress.conditionSteps;
        _progress.usedBusters = new List<UseBusterData>();
        _progress.buyBusters = new List<BuyBusterData>();
        _progress.target1 = new TargetStat();
        _progress.target2 = new TargetStat();
        var array = _level.GetArray("targets");
        // The level must have at least one entry in "targets". When there is only one, target2
        // keeps type 0 and count 0.
        _progress.target1.targetType = array[0].GetInt("targetType", 0);
        _progress.target1.needCounter = array[0].GetInt("count", 0);
        if (array.Count > 1) {                  // if more then 1 - 2nd target exist
            _progress.target2.targetType = array[1].GetInt("targetType", 0);
            _progress.target2.needCounter = array[1].GetInt("count", 0);
        }        
        _progress.platform = Application.platform.ToString();
        _progress.deviceModel = SystemInfo.deviceModel;

        _start.date = Helper.TimeStamp;
        _start.playerId = DataStorage.User.UserId;
        _start.uniqueId = DataStorage.User.GetUniqueId();
        // The analytics events carry the match number read before the increment below; the
        // incremented value is saved for the next attempt.
        _start.matchNumber = DataStorage.User.MatchNumber;
        _start.questId = _progress.questId;
        _start.missionId = _level.GetKey("id", String.Empty);
        _start.missionVersion = 1;
        _start.platform = Application.platform.ToString();
        _start.deviceModel = SystemInfo.deviceModel;

        Debug.Log(JsonUtility.ToJson(_start));
        new CmdAnalitics(AnaliticsCategory.match3, JsonUtility.ToJson(_start)).DoIt();

        DataStorage.User.MatchNumber++;
        DataStorage.User.SaveGame();

        // The first save happens at match start, so an attempt with no moves is still reported by
        // CheckSave.
        SaveProgres();
    }
    public static void Finish(bool win)
    {
        if (_progress == null) return;
        _progress.date = Helper.TimeStamp;
        if (win) _progress.eventType = "complete";
        else _progress.eventType = "fail";
        new CmdAnalitics(AnaliticsCategory.match3, JsonUtility.ToJson(_progress)).DoIt();
        Debug.Log(JsonUtility.ToJson(_progress));
        // After the save is cleared, CheckSave at the next launch finds nothing and sends no
        // second event.
        ClearSave();
    }
    public static void Exit()
    {
        if (_progress == null) return;
        _progress.date = Helper.TimeStamp;
        _progress.eventType = "exit";
        new CmdAnalitics(AnaliticsCategory.match3, JsonUtility.ToJson(_progress)).DoIt();
        Debug.Log(JsonUtility.ToJson(_progress));
        ClearSave();
    }
    /// <summary>
    /// Each move adds one entry to each target's complete list, so both lists always have the same
    /// length. UpdateTasks relies on this.
    /// </summary>
    public static void DoMove()
    {
        if (_progress == null) return;
        _progress.madeSteps++;
        _progress.leftSteps--;

        // The new entry repeats the previous count; the first entry is 0. UpdateTasks then
        // replaces it with the real value.
        _progress.target1.complete.Add(_progress.target1.complete.Count == 0 ? 0 : 
            _progress.target1.complete[_progress.target1.complete.Count - 1]);
        _progress.target2.complete.Add(_progress.target2.complete.Count == 0 ? 0 :
            _progress.target2.complete[_progress.target2.complete.Count - 1]);

        SaveProgres();
    }
    /// <summary>
    /// Replaces the counts for the current move only. For example, after the first DoMove, complete
    /// is [0]; UpdateTasks(3, 1) makes target1 [3]; the next DoMove gives [3, 3]. Before the first
    /// move, the call returns without saving.
    /// </summary>
    public static void UpdateTasks(int count0, int count1)
    {
        if (_progress == null) return;
        if (_progress.target1.complete.Count == 0) return;
        _progress.target1.complete[_progress.target1.complete.Count - 1] = count0;
        _progress.target2.complete[_progress.target2.complete.Count - 1] = count1;

        SaveProgres();
    }
    public static void BuyMoves(int count)
    {
        if (_progress == null) return;
        // Bought moves raise leftSteps only, so leftSteps can exceed conditionSteps minus
        // madeSteps.
        _progress.leftSteps += count;
        SaveProgres();
    }
    public static void UseBoost(string boost)
    {
        if (_progress == null) return;
        var data = new UseBusterData();
        data.bustId = boost;
        data.step = _progress.madeSteps;
        _progress.usedBusters.Add(data);
        SaveProgres();
    }
    public static void BuyBoost(string boost, int count)
    {
        if (_progress == null) return;
        var data = new BuyBusterData();
        data.bustId = boost;
        data.step = _progress.madeSteps;
        _progress.buyBusters.Add(data);
        SaveProgres();
    }

    /// <summary>
    /// The whole progress record is serialized and written again on every change, followed by an
    /// explicit PlayerPrefs.Save.
    /// </summary>
    static void SaveProgres()
    {
        PlayerPrefs.SetString("progress", JsonUtility.ToJson(_progress));
        PlayerPrefs.Save();
    }
    static void ClearSave()
    {
        PlayerPrefs.SetString("progress", String.Empty);
        PlayerPrefs.Save();
    }
    /// <summary>
    /// A non-empty "progress" value means the last attempt never reached Finish or Exit. It is
    /// loaded and sent as "exit" with a fresh timestamp, and _progress keeps the loaded record
    /// until Setup or Reset replaces it.
    /// </summary>
    public static void CheckSave()
    {
        string save = PlayerPrefs.GetString("progress");
        if (!String.IsNullOrEmpty(save))
        {
            _progress = JsonUtility.FromJson<LevelProgressData>(save);
            Exit();
        }
    }
}
