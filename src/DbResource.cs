/*
 * Describes resource definitions loaded from XML or JSON. DbResParam holds common sections plus
 * optional trade, cultivation, craft and animal-origin parts, each created only when its section
 * is present. Recipes and rewards are lists of DbRes. UpdateCfg resolves each recipe entry to its
 * definition in DataStorage.Resources, so it must run once every resource is loaded.
 * GetBuyPriceFor turns a quantity into a purchase price.
 */
using System.Collections.Generic;

public class DbTrade
{
    public DbRes CostPrem;
    public DbRes Sell;

    public List<DbRes> OrderReward = new List<DbRes>();

    public void Load(xmlNode node)
    {
        CostPrem = DbRes.Create(node.GetKey("costPrem"));
        Sell = DbRes.Create(node.GetKey("sellingPrice"));
        DbRes.Parse(node.GetKey("boardPrice"), OrderReward, true);
    }

    public void Load(utils.JSONNode node)
    {
        var row = node.GetNode("costPrem");
        // A section counts as absent when it is missing or its string form is a quoted null;
        // CostPrem then stays unset.
        if (row != null && row.ToString() != '\"' + "null" + '\"')
            CostPrem = DbRes.Create(row.GetKey("type", string.Empty), row.GetInt("value", 0));

        row = node.GetNode("sellingPrice");
        if (row != null && row.ToString() != '\"' + "null" + '\"')
            Sell = DbRes.Create(row.GetKey("type",string.Empty), row.GetInt("value",0));

        row = node.GetNode("boardPrice");
        // The presence check uses the node, but the rewards are read again as an array from the
        // parent by the same key.
        if (row != null && row.ToString() != '\"' + "null" + '\"')
            DbRes.AddInList(node.GetArray("boardPrice"), OrderReward);
    }
}

public class DbCultivation
{
    public DbGraphics Graphics;

    public int Time;

    public void Load(xmlNode node)
    {
        Graphics.Load(node.GetChild("graphics"));
        Time = node.GetChild("time").GetInt("value");
    }

    public void Load(utils.JSONNode node)
    {
        Graphics.Load(node.GetNode("graphics"));
        Time = node.GetInt("time", 0);
    }
}

public class DbAnimalOrigin
{
    public int Time;

    public void Load(xmlNode node)
    {
        Time = node.GetChild("time").GetInt("value");
    }

    public void Load(utils.JSONNode node)
    {
        Time = node.GetInt("time",0);
    }
}

public class DbCrafted
{
    public List<DbRes> Recipe = new List<DbRes>();
    public int Time;

    public void Load(xmlNode node)
    {
        // The recipe is one resource string parsed into a list; false is the last argument here,
        // unlike the reward parsing elsewhere.
        DbRes.Parse(node.GetChild("recipe").GetKey("resources"), Recipe, false);
        Time = node.GetChild("time").GetInt("value");
    }

    public void Load(utils.JSONNode node)
    {
        DbRes.AddInList(node.GetArray("recipe"),Recipe);
        Time = node.GetInt("time", 0);
    }
}

public class DbResParam
{
    public const string Gold = "gold", Real = "diamond", Expa = "xp", Repa = "reputation";
    public const string Boost0 = "sunburst", Boost1 = "thunderHammer", Boost2  = "pyrotechnics";
    public string Id;
    public DbRequired Required;
    public DbLocalized Localized;
    public DbGraphics Graphics;
    public DbOptions Options;
    /// <summary>
    /// Initialized so the XML path can load straight into it; the JSON path replaces it only when a
    /// trade section exists.
    /// </summary>
    public DbTrade Trade = new DbTrade();
    public DbCultivation Cultivation;
    public DbCrafted Craft;
    public DbAnimalOrigin AnimalOrigin;

    public void Load(xmlNode node)
    {
        Id = node.GetKey("humanReadableId");
        Required.Load(node.GetChild("required"));
        Localized.Load(node.GetChild("localizationKeys"));
        Graphics.Load(node.GetChild("graphics"));
        Options.Load(node.GetChild("options"));
        Trade.Load(node.GetChild("trade"));

        var child = node.GetChild("cultivation");
        if (child.IsValid)
        {
            Cultivation = new DbCultivation();
            Cultivation.Load(child);
        }

        child = node.GetChild("craft");
        if (child.IsValid)
        {
            Craft = new DbCrafted();
            Craft.Load(child);
        }

        child = node.GetChild("animalOrigin");
        if(child.IsValid)
        {
            AnimalOrigin = new DbAnimalOrigin();
            AnimalOrigin.Load(child);
        }
    }

    public void Load(utils.JSONNode node)
    {
        Id = node.GetKey("humanReadableId", string.Empty);
        Required.Load(node.GetNode("required"));
        Localized.Load(node.GetNode("localizationKeys"), false);
        Graphics.Load(node.GetNode("graphics"));
        Options.Load(node.GetNode("options"));

        var row = node.GetNode("trade");
        if (row != null)
        {
            Trade = new DbTrade();
            Trade.Load(node.GetNode("trade"));
        }
            

        // Each optional part stays null unless its section is present.
        row = node.GetNode("cultivation");
        if (row != null)
        {
            Cultivation = new DbCultivation();
            Cultivation.Load(row);
        }

        row = node.GetNode("craft");
        if (row != null)
        {
            Craft = new DbCrafted();
            Craft.Load(row);
        }
            
    
        row = node.GetNode("animalOrigin");
        if(row !=null)
        {
            AnimalOrigin = new DbAnimalOrigin();
            AnimalOrigin.Load(row);
        }
    }

    public void UpdateCfg()
    {
        // Links each recipe entry to its resource definition by Id, so every ingredient must
        // already be in DataStorage.Resources.
        if (Craft != null)
            for (int i = 0; i < Craft.Recipe.Count; i++)
                Craft.Recipe[i].Cfg = DataStorage.Resources[Craft.Recipe[i].Id];
    }

    public int GetBuyPriceFor(int count)
    {
        // Gold is priced through the GoldCost table for the whole count rather than per unit.
        if (Id == Gold)
            return DataStorage.Constants.GoldCost.GetVal(count);
        // Otherwise the price is linear: a CostPrem value of 4 and a count of 3 give 12. Resources
        // whose premium cost is not real return 0.
        if (Trade.CostPrem.IsReal)
            return Trade.CostPrem.Val * count;

        return 0;
    }
}
