using System.Collections.Generic;
using utils;

/// <summary>
/// One stage of an achievement: the count to reach and what it gives.
/// </summary>
public class DbAchievState
{
    public int Counter;
    public DbReward Reward = new DbReward();
}

/// <summary>
/// An achievement of db/achievs ("achivments" items): what it counts, which resources count
/// (none: any), and its three stages, e.g. {"id":"harvest","type":"Harvest","targets":["wheat"],
/// "localizationKeys":{"name":"achiev_harvest","descr":"achiev_harvest_desc"},
/// "graphics":{"icon":"achiev_harvest"},"states":[{"counter":10,"reward":[{"type":"diamond","value":1}]},…]}.
/// </summary>
public class DbAchiev
{
    public string Id;
    public bool Activated;
    public AchievType Type;
    public DbLocalized Localized;
    public DbGraphics Graphics;
    public List<DbResParam> Targets = new List<DbResParam>();
    public List<DbAchievState> States = new List<DbAchievState>();

    public void Load(JSONNode node)
    {
        Id = node.GetKey("id", string.Empty);
        Activated = node.GetInt("activated", 1) != 0;
        Type = node.GetEnum("type", AchievType.Level);
        Localized.Load(node.GetNode("localizationKeys"), true);
        Graphics.Load(node.GetNode("graphics"));

        // Target ids must be resources of the statics, or the lookup throws.
        string[] targets = node.GetStrArray("targets", string.Empty, 0);
        for (int i = 0; i < targets.Length; i++)
        {
            if (!string.IsNullOrEmpty(targets[i]))
            {
                Targets.Add(DataStorage.Resources[targets[i]]);
            }
        }

        JSONArray states = node.GetArray("states");
        for (int i = 0; i < states.Count; i++)
        {
            DbAchievState state = new DbAchievState
            {
                Counter = states[i].GetInt("counter", 0)
            };
            DbRes.AddInList(states[i].GetArray("reward"), state.Reward.Res);
            States.Add(state);
        }
    }
}
