/*
 * Builds a map object definition from XML or JSON. Common sections load into fixed members.
 * Optional sections (garbage, store, craft, storage, animal corral) each create their sub-object
 * only when present, leaving the member null otherwise. The XML form reads Type from mainFunction,
 * while the JSON form takes it from the caller. When a store is loaded, the required level is
 * raised to the level of the first Available store entry if that is higher.
 */
using UnityEngine;

public class DbMapObj
{
    public string Id;
    public DbRequired Required;
    public DbLocalized Localized;
    public DbGraphics Graphics;
    public DbSize Size;
    public DbOptions Options;
    public DbBuildingTime BuildingTime;
    public DbInterrelationships Interrelationships;

    public MapObjType Type;
    public DbGarbage Garbage;
    public DbStore Store;
    public DbCrafter Craft;
    public DbStorage Storage;
    public DbAnimalCorral AnimalCorral;

    public void Load(xmlNode node)
    {
        Id = node.GetKey("humanReadableId");
        Required.Load(node.GetChild("required"));
        Localized.Load(node.GetChild("localizationKeys"));
        Graphics.Load(node.GetChild("graphics"));
        Size.Load(node.GetChild("size"));
        Options.Load(node.GetChild("options"));
        BuildingTime.Load(node.GetChild("buildingTime"));
        Interrelationships.Load(node.GetChild("interrelationships"));

        var child = node.GetChild("mainFunction");
        // A missing or unmatched function value leaves Type as MapObjType.None.
        Type = child.GetEnum("function", MapObjType.None);

        child = node.GetChild("garbage");
        if (child.IsValid)
        {
            Garbage = new DbGarbage();
            Garbage.Load(child);
        }
            
        child = node.GetChild("store");
        if (child.IsValid)
        {
            Store = new DbStore();
            Store.Load(child);
            // Raises NeedLevel but never lowers it: NeedLevel 3 with an entry level of 5 becomes
            // 5, while an entry level of 2 leaves 3. Available must hold at least one entry here.
            if (Required.NeedLevel < Store.Available[0].Level)
                Required.NeedLevel = Store.Available[0].Level;
        }

        child = node.GetChild("craft");
        if (child.IsValid)
        {
            Craft = new DbCrafter();
            Craft.Load(child);
        }

        child = node.GetChild("storage");
        if (child.IsValid)
        {
            Storage = new DbStorage();
            Storage.Load(child);
        }
        child = node.GetChild("animalCorral");
        if(child.IsValid)
        {
            AnimalCorral = new DbAnimalCorral();
            AnimalCorral.Load(child);
        }
    }

    public void Load(utils.JSONNode node, MapObjType type)
    {
        Id = node.GetKey("humanReadableId", string.Empty);

        // The required section is optional in JSON; when it is absent, Required keeps its prior
        // contents.
        var h = node.GetNode("required");
        if (h != null)
            Required.Load(h);
        
        Localized.Load(node.GetNode("localizationKeys"), false);
        Graphics.Load(node.GetNode("graphics"));
        Size.Load(node.GetNode("size"));
        Options.Load(node.GetNode("options"));
        // JSON gives the build time as a plain number, with 0 when it is missing.
        BuildingTime.Load(node.GetLong("buildingTime", 0));
        // In JSON the interrelationships come from the buildingSite string rather than from a
        // node.
        Interrelationships.Load(node.GetKey("buildingSite", string.Empty));

        Type = type;

        h = node.GetNode("clearingNeedRes");
        // A section is taken only when it is present and does not compare equal to a parsed JSON
        // null.
        if (h != null && h != utils.JSON.Parse("null"))
        {
            Garbage = new DbGarbage();
            Garbage.Load(h);
        }

        h = node.GetNode("store");
        if (h != null && h != utils.JSON.Parse("null"))
        {
            Store = new DbStore();
            Store.Load(h);
            // In this path the level is raised only when Prices has entries, and it is still read
            // from Available[0].
            if (Store != null && Store.Prices.Count>0)
                if (Required.NeedLevel < Store.Available[0].Level)
                    Required.NeedLevel = Store.Available[0].Level;
        }
            
        h = node.GetNode("craft");
        if (h != null && h != utils.JSON.Parse("null"))
        {
            Craft = new DbCrafter();
            Craft.Load(h);
        }
            
        h = node.GetNode("storage");
        if (h != null && h != utils.JSON.Parse("null"))
        {
            Storage = new DbStorage();
            Storage.Load(h);
        }

        h = node.GetNode("animalCorral");
        if(h != null && h != utils.JSON.Parse("null"))
        {
            AnimalCorral = new DbAnimalCorral();
            AnimalCorral.Load(h);
        }
    }
}
