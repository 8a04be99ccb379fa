/*
 * Loads quest givers, quests and quest chains from either an XML node or a JSON node, with one
 * Load overload per format. A chain builds each of its quests and gives each one a Chain
 * back-reference. Each quest looks up its giver by key in DataStorage.QuestGivers, so givers must
 * be loaded before chains.
 */
using System.Collections.Generic;
using System.Linq;

public class DbQuestGiver
{
    public string Id;
    public DbLocalized Localized;
    public DbGraphics Graphics;

    public void Load(xmlNode node)
    {
        Id = node.GetKey("humanReadableId");
        Localized.Load(node.GetChild("localizationKeys"));
        Graphics.Load(node.GetChild("graphics"));
    }

    public void Load(utils.JSONNode node)
    {
        Id = node.GetKey("humanReadableId",string.Empty);
        // The JSON form stores the localization key as an integer, which becomes the name string;
        // a missing key gives "0".
        Localized.SetName(node.GetInt("localizationKeys", 0).ToString());
        Graphics.Load(node.GetNode("graphics"));
    }
}

public class DbQuest
{
    public string Id;
    public DbLocalized Localized;
    public DbQuestGiver Giver;
    public string Level;
    public DbQuestChain Chain;
    public bool IsCompleted = false;
    public List<DbRes> Reward = new List<DbRes>();

    public void Load(xmlNode node)
    {
        Id = node.GetKey("systemId");
        // The giver must already be registered under this key, or the indexer lookup fails.
        Giver = DataStorage.QuestGivers[node.GetKey("questgiver")];
        Localized.Load(node.GetChild("localizationKeys"));
        Level = node.GetChild("usedM3Level").GetKey("m3LevelId");
        DbRes.Parse(node.GetChild("reward").GetKey("value"), Reward, true);
    }

    public void Load(utils.JSONNode node)
    {
        // A missing systemId yields "0", so quests without one share the same Id.
        Id = node.GetInt("systemId", 0).ToString();
        Giver = DataStorage.QuestGivers[node.GetKey("questgiver", string.Empty)];
        Localized.Load(node.GetNode("localizationKeys"), false);
        Level = node.GetNode("usedM3Level").GetKey("m3LevelId", string.Empty);
        var reward = node.GetArray("reward");
        DbRes.AddInList(reward, Reward);
    }
}

public class DbQuestChain
{
    public string Id;
    public DbLocalized Localized;
    public List<string> Required = new List<string>();
    public List<DbQuest> Quests = new List<DbQuest>();

    public void Load(xmlNode node)
    {
        Id = node.GetKey("humanReadableId");
        Localized.Load(node.GetChild("localizationKeys"));

        // Splitting "a,,b" gives "a", "", "b", and an empty key gives one empty string; the next
        // line drops these empty entries.
        Required = node.GetChild("givingQuestRequired").GetKey("completeQuestLines").Split(',').ToList();
        Required.RemoveAll(string.IsNullOrEmpty);

        var child = node.GetChild("quests").FirstChild;
        // child.Next() advances the same node in place; the loop ends only when it stops being
        // valid.
        while (child.IsValid)
        {
            DbQuest quest = new DbQuest();
            quest.Load(child);
            // Set after Load, so the quest's own Load cannot see its chain.
            quest.Chain = this;
            Quests.Add(quest);
            child.Next();
        }
    }

    public void Load(utils.JSONNode node)
    {
        Id = node.GetKey("humanReadableId", string.Empty);
        Localized.Load(node.GetNode("localizationKeys"), false);
        // Unlike the XML path this appends, so calling Load twice keeps the earlier entries.
        Required.AddRange(node.GetStrArray("givingQuestRequired", string.Empty, 1));
        Required.RemoveAll(string.IsNullOrEmpty);

        var questsJSON = node.GetArray("quests");

        for (int i = 0; i < questsJSON.Count; i++)
        {
            DbQuest quest = new DbQuest();
            quest.Load(questsJSON[i]);
            quest.Chain = this;
            Quests.Add(quest);
        }
    }
}
