/*
 * Holds the game's static catalogue in shared static collections and fills them from two sources.
 * LoadStatic asks the server for resources, map objects and avatars, and Load reads the remaining
 * tables from local resource files. The Db* classes each parse one record from JSON, and most can
 * also parse from an xmlNode. Records that cite a resource through DbRes look the id up in
 * DataStorage.Resources, and a keeper looks its element up in DataStorage.Elements. Those
 * dictionaries must therefore be filled before the records that use them are parsed. The User
 * object and the save and validation helpers are reached through the same static class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CmdNet;
using Quests;
using theGame;
using UnityEngine;
using utils;
using Object = UnityEngine.Object;

/// <summary>
/// Глобальное хранилище всей ифнормаци по игре - описание игры, и собственно
/// работа с user - сохранять и загружать игру
/// </summary>
internal static class DataStorage
{
    private static readonly Lang Lang = new Lang();

    #region Database

    /// <summary>
    /// Keyed by animal id from db/animals; DbAnimalCorral.GetAnimal resolves its type through this
    /// dictionary.
    /// </summary>
    public static Dictionary<string, DbAnimal> Animals = new Dictionary<string, DbAnimal>();

    /// <summary>
    /// Every map object category from the statics response goes into this one dictionary, so ids
    /// must be unique across all categories.
    /// </summary>
    public static Dictionary<string, DbMapObj> MapObjs = new Dictionary<string, DbMapObj>();

    /// <summary>
    /// Текстуры и имена с данными о всевозможных ресурсах в игре
    /// </summary>
    public static Dictionary<string, DbResParam> Resources = new Dictionary<string, DbResParam>();

    /// <summary>
    /// Параметры с данными о всевозможных Фермерах в игре
    /// </summary>
    public static Dictionary<string, DbMapObjAvatar> MapAvatars = new Dictionary<string, DbMapObjAvatar>();

    /// <summary>
    /// Filled by Load in file order; Dictionary.Add throws on a repeated id, which stops the rest
    /// of Load.
    /// </summary>
    public static Dictionary<string, DbChunk> Chunks = new Dictionary<string, DbChunk>();
    public static DbConstants Constants = new DbConstants();
    /// <summary>
    /// Keeps chain order from the file, while Quests below indexes every quest of every chain by
    /// id.
    /// </summary>
    public static List<DbQuestChain> QuestChains = new List<DbQuestChain>();
    public static Dictionary<string, DbQuest> Quests = new Dictionary<string, DbQuest>();
    public static Dictionary<string, DbQuestGiver> QuestGivers = new Dictionary<string, DbQuestGiver>();
    public static Dictionary<string, DbAchiev> Achievs = new Dictionary<string, DbAchiev>();
    public static List<DbDonat> Donat = new List<DbDonat>();
    public static List<DbOffers> Offers = new List<DbOffers>();
    /// <summary>
    /// Starts at 999 but Load overwrites it with offersRestrictionCount, which becomes 0 when that
    /// key is missing.
    /// </summary>
    public static int maxShowedOffers = 999;
    public static List<DbOrder> Orders = new List<DbOrder>();
    public static List<DbCustomer> Customers = new List<DbCustomer>();
    public static Dictionary<string, DbPlayerIcon> PlayerIcons = new Dictionary<string, DbPlayerIcon>();
    public static Dictionary<string, DbElement> Elements = new Dictionary<string, DbElement>();
    public static Dictionary<string, DbKeeper> Keepers = new Dictionary<string, DbKeeper>();
    public static DbSeasons Seasons;
    public static jmContainers Containers;
    public static jmChests Chests;

    #endregion

    /// <summary>
    /// Stays null until CreateUser runs; LoadLocalSave and DbStorage.GetCapacity depend on it.
    /// </summary>
    public static User User;

    /// <summary>
    /// Both loaders return at once when this is true.
    /// </summary>
    public static bool Loaded;
    /// <summary>
    /// Stays 0 until the statics callback in LoadStatic has parsed everything, and is then set to
    /// 1.
    /// </summary>
    public static int LoadingState = 0;

    /// <summary>
    /// Loads language data, then requests "/statics" through CmdUniversalData; the delegate parses
    /// the reply and ConnectionError handles failures.
    /// </summary>
    public static void LoadStatic()
    {
        // Both entry points share this guard, so a second call while Loaded is true changes
        // nothing.
        if (Loaded) return;

        Lang.Load();

        CmdUniversalData cmd = new CmdUniversalData();

        // The delegate is the success callback: it fills Resources first, then map objects, then
        // avatars, and sets LoadingState last.
        cmd.Run("/statics", null, delegate(string data)
        {
            JSONNode json = JSONNode.Parse(data);

            JSONArray resources = json.GetArray("resources");
            for (int i = 0; i < resources.Count; ++i)
            {
                DbResParam res = new DbResParam();
                res.Load(resources[i]);
                // Indexer assignment, so a repeated resource id replaces the earlier entry instead
                // of throwing.
                Resources[res.Id] = res;
            }

            // A second pass, made only after every resource in the reply has been stored, calls
            // UpdateCfg on every stored value, including any stored before this call.
            foreach (DbResParam resParam in DataStorage.Resources.Values)
            {
                resParam.UpdateCfg();
            }

            // Runs after Resources is filled, so the resource dictionary is complete by the time
            // map objects are parsed.
            WriteJSONMapObjects(json);

            resources = json.GetArray("avatarMapObjects");
            for (int i = 0; i < resources.Count; ++i)
            {
                DbMapObjAvatar res = new DbMapObjAvatar();
                res.Load(resources[i]);
                // Add rather than the indexer, so a duplicate avatar id throws inside the callback
                // and LoadingState is not set.
                MapAvatars.Add(res.Id, res);
            }

            LoadingState = 1;
        }
            , ConnectionError, false, true);
    }

    /// <summary>
    /// Фатальная ошибка,ошибка соеденения
    /// </summary>
    /// <param name="errors">Все ошибки</param>
    private static void ConnectionError(List<int> errors)
    {
        // Any error list, even an empty one, switches to the "lost_connection" screen; the error
        // codes are not inspected.
        ScreenManager.CurManager.SwitchScreen("lost_connection");
    }

    /// <summary>
    /// Tags each element of the array with the given type and adds it to the shared MapObjs
    /// dictionary.
    /// </summary>
    private static void AddArrayInMapObjects(JSONArray array, MapObjType type)
    {
        for (int i = 0; i < array.Count; ++i)
        {
            DbMapObj mapObj = new DbMapObj();
            mapObj.Load(array[i],type);
            // Dictionary.Add throws on an id that is already present, including one added from a
            // different category.
            MapObjs.Add(mapObj.Id, mapObj);
        }
    }

    /// <summary>
    /// Reads each map object category from the statics JSON in a fixed order and stores them all in
    /// MapObjs.
    /// </summary>
    private static void WriteJSONMapObjects(JSONNode json)
    {
        Debug.Log(json.GetArray("mapObjectGarbage").ToString());
        AddArrayInMapObjects(json.GetArray("mapObjectGarbage"), MapObjType.Garbage);
        AddArrayInMapObjects(json.GetArray("mapObjectCraft"), MapObjType.Craft);
        AddArrayInMapObjects(json.GetArray("mapAnimalCorral"), MapObjType.AnimalCorral);
        AddArrayInMapObjects(json.GetArray("mapObjectGarden"), MapObjType.Garden);
        AddArrayInMapObjects(json.GetArray("mapObjectAchievements"), MapObjType.Achievements);
        AddArrayInMapObjects(json.GetArray("mapObjectStorage"), MapObjType.Storage);
        AddArrayInMapObjects(json.GetArray("mapObjectBulletinBoard"), MapObjType.BulletinBoard);
        AddArrayInMapObjects(json.GetArray("mapObjectReputationTable"), MapObjType.ReputationTable);

        // Site objects and decorations are both stored as MapObjType.Decoration, so callers cannot
        // tell them apart by type.
        AddArrayInMapObjects(json.GetArray("mapObjectSite"), MapObjType.Decoration);
		AddArrayInMapObjects(json.GetArray("mapObjectDecorations"), MapObjType.Decoration);
    }

    public static void Load()
    {
        if (Loaded) return;

        JSONNode json = ResStorage.GetJson("db/chunks");

        JSONArray array = json.GetArray("chunks");

        for (int i = 0; i < array.Count; ++i)
        {
            DbChunk chunk = new DbChunk();
            chunk.Load(array[i]);
            // Add throws ArgumentException on a duplicate chunk id.
            Chunks.Add(chunk.Id, chunk);
        }

        // Константы
        json = ResStorage.GetJson("db/constants");
        // Constants is created with the class, so Load fills the existing instance rather than
        // replacing it.
        Constants.Load(json);

        // Задания
        json = ResStorage.GetJson("db/questGivers");
        array = json.GetArray("questGivers");
        for (int i = 0; i < array.Count; ++i)
        {
            DbQuestGiver chain = new DbQuestGiver();
            chain.Load(array[i]);
            QuestGivers.Add(chain.Id, chain);
        }

        json = ResStorage.GetJson("db/questsLines");
        // Each chain holds its own quests; besides storing the chain, every quest is added to the
        // flat Quests dictionary by id.
        array = json.GetArray("questsLines");
        for (int i = 0; i < array.Count; ++i)
        {
            DbQuestChain chain = new DbQuestChain();
            chain.Load(array[i]);

            QuestChains.Add(chain);
            for (int j = 0; j < chain.Quests.Count; ++j)
            {
                // A quest id that appears in two chains makes Add throw, which aborts Load before
                // animals and the later tables are read.
                Quests.Add(chain.Quests[j].Id, chain.Quests[j]);
            }
        }

        // Животные
        json = ResStorage.GetJson("db/animals");
        array = json.GetArray("animals");
        for (int i = 0; i < array.Count; ++i)
        {
            DbAnimal animal = new DbAnimal();
            animal.Load(array[i]);
            Animals.Add(animal.Id, animal);
        }

        // Достижения

        JSONNode json_achievs = ResStorage.GetJson("db/achievs");
        JSONArray array_achievs = json_achievs.GetArray("achivments");

        for (int i = 0; i < array_achievs.Count; ++i)
        {
            // A missing "activated" key counts as 1, so only an explicit 0 leaves an achievement
            // out of Achievs.
            int activated = array_achievs[i].GetInt("activated", 1);
            if (activated == 0) continue; // не включенная ачивка
            DbAchiev achiev = new DbAchiev();
            achiev.Load(array_achievs[i]);
            Achievs.Add(achiev.Id, achiev);
        }

        JSONNode json_playerIcon = ResStorage.GetJson("db/playerIcon");
        JSONArray array_playerIcon = json_playerIcon.GetArray("playerIcon");

        for (int i = 0; i < array_playerIcon.Count; ++i)
        {
            DbPlayerIcon icons = new DbPlayerIcon();
            icons.Load(array_playerIcon[i]);
            PlayerIcons.Add(icons.Id, icons);
        }

        //Донат магазин
        JSONNode json_donat = ResStorage.GetJson("db/donatShop");
        // The donat file's root node is read as an array, unlike the other files, which wrap their
        // array in a named key; the achievement variable is reused for it.
        array_achievs = json_donat.AsArray;

        for (int i = 0; i < array_achievs.Count; ++i)
        {
            DbDonat donat = new DbDonat();

            donat.Load(array_achievs[i]);
            Donat.Add(donat);
        }

        JSONArray array_offers = ResStorage.GetJson("db/offers").GetArray("offers");
        // The offers file is fetched a second time to read the count; a missing key gives 0 here.
        maxShowedOffers = ResStorage.GetJson("db/offers").GetInt("offersRestrictionCount", 0);
        for (int i = 0; i < array_offers.Count; ++i)
        {
            DbOffers donat = new DbOffers();
            donat.Load(array_offers[i]);
            Offers.Add(donat);
        }

        JSONNode jsonOrders = ResStorage.GetJson("db/orders");
        JSONArray arrOrders = jsonOrders.GetArray("orders");
        for (var i = 0; i < arrOrders.Count; i++)
        {
            var dbOrder = new DbOrder();
            dbOrder.Load(arrOrders[i]);
            Orders.Add(dbOrder);
        }

        arrOrders = jsonOrders.GetArray("customers");
        for (var i = 0; i < arrOrders.Count; i++)
        {
            var dbCustomer = new DbCustomer();
            dbCustomer.Load(arrOrders[i]);
            Customers.Add(dbCustomer);
        }

        // JsonUtility maps the text onto DbSeasons by its serialisable fields, not through
        // JSONNode.
        Seasons = JsonUtility.FromJson<DbSeasons>(ResStorage.GetText("db/seasons"));
        // Only the containers parse is guarded: an exception is logged and Containers keeps its
        // previous value, which is null on a first run, and loading continues with chests.
        try
        {
            Containers = JsonUtility.FromJson<jmContainers>(ResStorage.GetText("db/containers"));
        }
        catch(Exception e)
        {
            Debug.LogError("Error text := " + e.Message);
        }
      
        Chests = JsonUtility.FromJson<jmChests>(ResStorage.GetText("db/pvp"));


        #region Pet

        // Elements and keepers share the db/keepers file; elements come first so each keeper's
        // element key resolves.
        JSONNode petsJson = ResStorage.GetJson("db/keepers");
        JSONArray array_Element = petsJson.GetArray("elements");
        for (int i = 0; i < array_Element.Count; ++i)
        {
            DbElement element = new DbElement();
            element.Load(array_Element[i]);
            Elements.Add(element.Id, element);
        }

        JSONArray array_pet = petsJson.GetArray("keepers");
        for (int i = 0; i < array_pet.Count; ++i)
        {
            DbKeeper pet = new DbKeeper();
            pet.Load(array_pet[i]);
            Keepers.Add(pet.Id, pet);
        }

        #endregion
    }

    /// <summary>
    /// Replaces any existing User with a new instance.
    /// </summary>
    public static void CreateUser()
    {
        User = new User();
    }

    /// <summary>
    /// Returns false when CreateUser has not run yet; otherwise the result of the user's own local
    /// load.
    /// </summary>
    public static bool LoadLocalSave()
    {
        if (User != null)
            return User.LoadLocalGame();
        return false;
    }

    /// <summary>
    /// Returns false when TheGame has no TimeSaveGame component; otherwise that component decides.
    /// </summary>
    public static bool CheckLoadSave()
    {
        if (TheGame.GetComponent<TimeSaveGame>() != null)
            return TheGame.GetComponent<TimeSaveGame>().CheckLoadGame();
        return false;
    }

    /// <summary>
    /// Chunk validation runs only if ChunkManager exists and reports LoadInformation; the quest
    /// system is initialised whenever its manager exists, after the chunk step.
    /// </summary>
    public static void ValidationInformation()
    {
        if (TheGame.GetComponent<ChunkManager>() != null && TheGame.GetComponent<ChunkManager>().LoadInformation)
        {
            TheGame.GetComponent<ChunkManager>().ValidationInformationChunk();
        }

        if (TheGame.GetComponent<QuestSystemManager>() != null)
        {
            TheGame.GetComponent<QuestSystemManager>().Init();
        }
    }
}

/// <summary>
/// One shop entry, read from db/donatShop; both the cost and the product resources go through
/// DbRes, so Resources must already hold their ids.
/// </summary>
class DbDonat
{
    public string Id;
    public string Sku;
    /// <summary>
    /// Если обьект покупается за игровые ресурсы
    /// </summary>
    public DbReward Cost;

    public DbReward Reward;
    public float Multiplier;
    public int Duration;
    public int Cooldown;
    public string Prefub;
    public string Category;
    public int VipTime;

	/// <summary>
	/// Missing string keys become empty strings and missing numbers become 0; Cost and Reward stay
	/// null when their nodes are absent.
	/// </summary>
	public void Load(JSONNode data)
	{
        Id = data.GetKey("id", "");
        Sku = data.GetKey("sku", "");
		Prefub = data.GetKey("prefab", "");
		Category = data.GetKey("category", "");

		JSONNode coat = data.GetNode("cost");

		if (coat != null)
		{
			Cost = new DbReward();
			// Reads a single type/value pair from the cost node into Cost.Res; an unknown type
			// makes the Resources lookup throw.
			DbRes.AddInList(coat, Cost.Res);
		}
		// The resources node sits under products, so products must be present for this chained
		// lookup.
		JSONNode reward = data.GetNode("products").GetNode("resources");
		if (reward != null)
		{
			Reward = new DbReward();
			DbRes.AddInList(reward, Reward.Res);
		}

		Multiplier = data.GetFloat("multiplier", 0f);
		Duration = data.GetInt("duration", 0);
		Cooldown = data.GetInt("cooldown", 0);

		// VIP time is read as text and converted with int.Parse, so a non-numeric value throws
		// FormatException, while an empty or missing value leaves VipTime at 0.
		string vipCount = data["products"].GetKey("vip", string.Empty);
		if (string.IsNullOrEmpty(vipCount) == false)
			VipTime = int.Parse(vipCount);
	}
}

public class DbEffectiveness
{
    /// <summary>
    /// Элемент чье урон куда и как будет отражен
    /// </summary>
    public string Element;

    /// <summary>
    /// 2-> урон удвойть, 0.5-> урон будет расчитанн 50/100
    /// </summary>
    public float Efficiency;

    /// <summary>
    /// Missing keys give an empty element name and an efficiency of 0.
    /// </summary>
    public static DbEffectiveness FromJson(JSONNode data)
    {
        DbEffectiveness efficiency = new DbEffectiveness
        {
            Element = data.GetKey("element", string.Empty),
            Efficiency = data.GetFloat("efficiency", 0)
        };

        return efficiency;
    }
}

/// <summary>
/// Данны о Элементе....
/// </summary>
public class DbElement
{
    /// <summary>
    /// Taken from the "element" key, the same key DbKeeper uses to find its element in
    /// DataStorage.Elements.
    /// </summary>
    public string Id;
    public Color Color;
    public string Name;
    public string DamageName;
    public string Icon;
    public Elements HarvestType;
    public String Vulnerability;

    /// <summary>
    /// Эффективности против других элементов
    /// </summary>
    public List<DbEffectiveness> Effectiveness = new List<DbEffectiveness>();

    /// <summary>
    /// Clears Effectiveness before refilling it, so loading the same object twice does not
    /// duplicate entries.
    /// </summary>
    public void Load(JSONNode data)
    {
        Id = data.GetKey("element", string.Empty);

        JSONArray effectiveness = data.GetArray("effectiveness");
        Effectiveness.Clear();
        for (int i = 0; i < effectiveness.Count; ++i)
        {
            Effectiveness.Add(DbEffectiveness.FromJson(effectiveness[i]));
        }

        string color = data.GetKey("color", string.Empty);
        // The hex text is parsed with -1 passed as the fallback, and the resulting integer is
        // turned into a Color by Helper.ColorFromInt.
        Color = Helper.ColorFromInt(Helper.ParseHex(color, -1));

        Name = data.GetKey("name", string.Empty);
        DamageName = data.GetKey("nameDamage", string.Empty);
        Icon = data.GetKey("icon", string.Empty);

        // A missing or unrecognised harvestType falls back to Elements.None.
        HarvestType = data.GetEnum("harvestType", Elements.None);

        Vulnerability = data.GetKey("txtVulnerability", string.Empty);

    }
}

/// <summary>
/// One ability of a keeper, built by FromJson; enum fields fall back to None and text fields to
/// empty strings.
/// </summary>
public class DbAbility
{
    public AbilityType Type;
    public string Trigger;

    public Elements HarvestType;
    public int HarvestCount;

    public string Name;
    public string Icon;

    public static DbAbility FromJson(JSONNode data)
    {
        DbAbility petAbility = new DbAbility
        {
            Type = data.GetEnum("abilityType", AbilityType.None),
            Trigger = data.GetKey("triggerUse", string.Empty),

            HarvestType = data.GetEnum("harvestType", Elements.None),
            HarvestCount = data.GetInt("harvestCount", 0),

            Name = data.GetKey("name", string.Empty),
            Icon = data.GetKey("icon", string.Empty)
        };

        return petAbility;
    }
}

/// <summary>
/// One level row of a keeper: level number, stamina, the xp needed for it and its damage.
/// </summary>
public class DbKeeperLevel
{
    public int Level;
    public int Stamina;
    public int NeedXp;
    public float Damage;
    
    public static DbKeeperLevel FromJson(JSONNode data)
    {
        DbKeeperLevel pet = new DbKeeperLevel
        {
            Level = data.GetInt("level", 0),
            Stamina = (int)Math.Round(data.GetFloat("stamina", 0)),
            NeedXp = data.GetInt("needXp", 0),
            Damage = data.GetFloat("damage", 0)
        };
        return pet;
    }
}
//Keeper - Питомец
public class DbKeeper
{
    /// <summary>
    /// Taken from the "keeperId" key and used as the key in DataStorage.Keepers.
    /// </summary>
    public string Id;
    public string Name;
    public string Desc;
    public DbElement Element;
    public string Graphics;

    public List<DbAbility> Abilities = new List<DbAbility>();
    public List<DbKeeperLevel> Levels = new List<DbKeeperLevel>();

    /// <summary>
    /// Both lists are cleared before they are refilled from the arrays, keeping file order, which
    /// Levels relies on if callers index it by level.
    /// </summary>
    public void Load(JSONNode data)
    {
        Id = data.GetKey("keeperId", string.Empty);
        Name = data.GetKey("name", string.Empty);
        Desc = data.GetKey("descr", string.Empty);
        // Direct indexer lookup: an element key missing from Elements throws KeyNotFoundException,
        // so Elements must be loaded first.
        Element = DataStorage.Elements[data.GetKey("element", string.Empty)];
        Graphics = data.GetKey("graphics", string.Empty);

        Abilities.Clear();
        JSONArray abilities = data.GetArray("abilities");
        for (int i = 0; i < abilities.Count; ++i)
        {
            Abilities.Add(DbAbility.FromJson(abilities[i]));
        }

        Levels.Clear();
        JSONArray levels = data.GetArray("levels");
        for (int i = 0; i < levels.Count; ++i)
        {
            Levels.Add(DbKeeperLevel.FromJson(levels[i]));
        }
    }
}

/// <summary>
/// Level gate for an object; the JSON loader uses 0 when needLevel is missing.
/// </summary>
public struct DbRequired
{
    public int NeedLevel;

    public void Load(xmlNode node)
    {
        NeedLevel = node.GetInt("needLevel");
    }

    public void Load(JSONNode node)
    {
        NeedLevel = node.GetInt("needLevel", 0);
    }
}

public struct DbLocalized
{
    public string Desc;
    public string Name;

    public void Load(xmlNode node)
    {
        Desc = node.GetKey("descr");
        Name = node.GetKey("name");
    }

    /// <summary>
    /// With isString the name and description keys are kept as text; otherwise they are read as
    /// numbers and stored as their decimal text.
    /// </summary>
    public void Load(JSONNode node, bool isString = false)
    {
        if (isString)
        {
            Desc = node.GetKey("descr", string.Empty);
            Name = node.GetKey("name", string.Empty);
        }
        else
        {
            // из за этого, даже при переходе к JSON все переменные Descr и Name остаются объявленными как string
            Desc = node.GetInt("descr", 0).ToString();
            Name = node.GetInt("name", 0).ToString();
        }
    }
	/// <summary>
	/// Replaces only Name; Desc keeps its loaded value.
	/// </summary>
	public void SetName(string name)
    {
        Name = name;
    }
}

public struct DbGraphics
{
    public string Icon;
    public string Model;
    public ModelType ModelType;
    public string Ground;
    public string Shadow;

    /// <summary>
    /// The XML and JSON loaders both default modelType to Sprite when it is missing.
    /// </summary>
    public void Load(xmlNode node)
    {
        Icon = node.GetKey("icon");
        Model = node.GetKey("model");
        Ground = node.GetKey("ground");
        Shadow = node.GetKey("shadow");
        ModelType = node.GetEnum("modelType", global::ModelType.Sprite);
    }

    public void Load(JSONNode node)
    {
        // A null graphics node leaves every field at its default, so Icon and Model stay null
        // rather than empty.
        if (node == null) return;
        Icon = node.GetKey("icon", string.Empty);
        Model = node.GetKey("model", string.Empty);
        Ground = node.GetKey("ground", string.Empty);
        Shadow = node.GetKey("shadow", string.Empty);
        ModelType = node.GetEnum("modelType", global::ModelType.Sprite);
    }
}

public struct DbSize
{
    public int Width;
    public int Height;

    /// <summary>
    /// Footprint size; the JSON loader gives 0 for a missing width or height.
    /// </summary>
    public void Load(xmlNode node)
    {
        Width = node.GetInt("width");
        Height = node.GetInt("height");
    }
    public void Load(JSONNode node)
    {
        Width = node.GetInt("width", 0);
        Height = node.GetInt("height", 0);
    }
}

public struct DbBuildingTime
{
    /// <summary>
    /// Held as long, though both node loaders read it through GetInt; the long overload sets it
    /// directly.
    /// </summary>
    public long BuildingTime;

    public void Load(xmlNode node)
    {
        BuildingTime = node.GetInt("value");
    }

    public void Load(JSONNode node)
    {
        BuildingTime = node.GetInt("value", 0);
    }
	public void Load(long value)
	{
		BuildingTime = value;
	}

}

/// <summary>
/// Only an xmlNode or a plain string can set BuildingSite; there is no JSON overload.
/// </summary>
public struct DbInterrelationships
{
    public string BuildingSite;

    public void Load(xmlNode node)
    {
        BuildingSite = node.GetKey("buildingSite");
    }


    public void Load(string value)
    {
        BuildingSite = value;
    }
}

public struct DbOptions
{
    public bool CanBuy;
    public bool CanMove;
    public bool Crafted;
    public bool Cultivated;
    public int InStorage;
    public bool NeedHint;

    /// <summary>
    /// Each flag is true for any nonzero integer, so canMoved of 2 is the same as 1.
    /// </summary>
    public void Load(xmlNode node)
    {
        CanBuy = (node.GetInt("canBuyInStore") == 0) ? false : true;
        CanMove = (node.GetInt("canMoved") == 0) ? false : true; 
        Crafted = (node.GetInt("crafted") == 0) ? false : true; 
        Cultivated = (node.GetInt("cultivated") == 0) ? false : true; 
        InStorage = node.GetInt("inStorage");
        NeedHint = node.GetBool("needHint", false);
    }

    public void Load(JSONNode node)
    {
        CanBuy = (node.GetInt("canBuyInStore", 0) == 0) ? false : true;
        CanMove = (node.GetInt("canMoved", 0) == 0) ? false : true;
        Crafted = (node.GetInt("crafted", 0) == 0) ? false : true;
        Cultivated = (node.GetInt("cultivated", 0) == 0) ? false : true;
        InStorage = node.GetInt("inStorage", 0);
       // In the JSON loader needHint is an integer flag like the others, while the XML loader
       // reads it with GetBool.
       NeedHint = node.GetInt("needHint", 0) == 0 ? false : true;
	}
}

/// <summary>
/// A resource with a value range, read from text such as "2-5:wood"; each call to GetDbRes draws a
/// new amount.
/// </summary>
public class DbResRandom
{
    /// <summary>
    /// Id ресурса
    /// </summary>
    public string Id;
    public int ValMin;
    public int ValMax;
    public DbResParam Cfg;

    /// <summary>
    /// These flags compare Id with fixed resource ids; an empty DbResRandom has a null Id and
    /// matches none of them.
    /// </summary>
    public bool IsGold { get { return Id == "gold"; } }
    public bool IsReal { get { return Id == "diamond"; } }
    public bool IsExpa { get { return Id == "xp"; } }

    /// <summary>
    /// Splits on ':' for the amount and id, then splits the amount on '-': "2-5:wood" gives ValMin
    /// 2 and ValMax 5, and "3:wood" gives 3 for both.
    /// </summary>
    public static DbResRandom Create(string val)
    {
        string[] ss = val.Split(':');
        if (ss.Length == 2)
        {
            string[] sv = ss[0].Split('-');
            if (DataStorage.Resources.ContainsKey(ss[1]))
            {
                return new DbResRandom
                {
                    Id = ss[1],
                    ValMin = Helper.Parse(sv[0], -1),
                    ValMax = Helper.Parse(sv.Length >= 2 ? sv[1] : sv[0], -1),
                    Cfg = DataStorage.Resources[ss[1]]
                };
            }
            else
            {
                Debug.LogError("unknown resource id [" + ss[1] + "]");
            }
        }
        // A malformed string or an unknown id returns an empty object with a null Id, zero values
        // and a null Cfg.
        return new DbResRandom();
    }

    public int GetRandomVal()
    {
        // ValMax + 1 is passed as the upper argument, so for 2-5 the call is Helper.SyncRand(2,
        // 6).
        int res = Helper.SyncRand(ValMin, ValMax + 1);
        return res;
    }

    /// <summary>
    /// Each call draws a fresh amount; the Cfg reference is shared with this object, not copied.
    /// </summary>
    public DbRes GetDbRes()
    {
        return new DbRes
        {
            Cfg = Cfg,
            Id = Id,
            Val = GetRandomVal()
        };
    }
}

/// <summary>
/// One resource amount: its id, a count and the shared DbResParam config from
/// DataStorage.Resources.
/// </summary>
public class DbRes
{
    /// <summary>
    /// Id ресурса
    /// </summary>
    public string Id;
    public int Val;
    public DbResParam Cfg;

    #region Utils - Статические методы 

    /// <summary>
    /// Each array element needs "type" and "value"; the type is looked up with the Resources
    /// indexer, so an unknown type throws and stops the loop.
    /// </summary>
    public static void AddInList(JSONArray array, List<DbRes> list)
    {
        for (int i = 0; i < array.Count; ++i)
        {
            DbRes res = new DbRes
            {
                Id = array[i].GetKey("type", string.Empty),
                Val = array[i].GetInt("value", 0),
                Cfg = DataStorage.Resources[array[i].GetKey("type", string.Empty)]
            };
            list.Add(res);
        }
    }

    /// <summary>
    /// Создает игровой ресурс (с имене и текстурой) по его описанию из Json - формата
    /// </summary>
    /// <param name="node"></param>
    /// <param name="list"></param>
    public static void AddInList(JSONNode node, List<DbRes> list)
    {
            DbRes res = new DbRes
            {
                Id = node.GetKey("type", string.Empty),
                Val = node.GetInt("value", 0),
                Cfg = DataStorage.Resources[node.GetKey("type", string.Empty)]
            };
            list.Add(res);
    }

    #endregion

    /// <summary>
    /// Shallow copy: Id and Val are copied, while the copy points to the same Cfg instance.
    /// </summary>
    public DbRes Copy()
    {
        return new DbRes()
        {
            Id = Id,
            Val = Val,
            Cfg = Cfg
        };
    }

    #region Static

    /// <summary>
    /// One shared instance with a null Id, Val 0 and a null Cfg; its fields are public and
    /// writable.
    /// </summary>
    public static readonly DbRes EmptyDbRes = new DbRes();

    public bool IsGold { get { return Id == "gold"; } }
    public bool IsReal { get { return Id == "diamond"; } }
    public bool IsExpa { get { return Id == "xp"; } }
    /// <summary>
    /// The IsGold/IsReal/IsExpa set matches the one on DbResRandom, with a reputation check added.
    /// </summary>
    public bool IsRepa { get { return Id == "reputation"; } }
    
    /// <summary>
    /// Создает игровой ресурс (с имене и текстурой) по его описанию из Json - формата
    /// </summary>
    /// <param name="val"></param>
    /// <returns></returns>
    public static DbRes Create(string val)
    {
        // The expected form is "amount:id", so "5:gold" gives Id "gold" and Val 5; any other
        // number of ':' parts skips to the empty result.
        string[] ss = val.Split(':');
        if (ss.Length == 2)
        {
            if (DataStorage.Resources.ContainsKey(ss[1]))
            {
                return new DbRes
                {
                    Id = ss[1],
                    Val = Helper.Parse(ss[0], -1),
                    Cfg = DataStorage.Resources[ss[1]]
                };
            }
            else
            {
                Debug.LogError("unknown resource id [" + ss[1] + "]");
            }
        }
        return new DbRes();
    }

    /// <summary>
    /// Checks the id with ContainsKey before the lookup, so an unknown id is logged and an empty
    /// DbRes is returned instead of throwing.
    /// </summary>
    public static DbRes Create(string id, int val)
    {
        if (DataStorage.Resources.ContainsKey(id))
        {
            return new DbRes
            {
                Id = id,
                Val = val,
                Cfg = DataStorage.Resources[id]
            };
        }
        Debug.LogError("unknown resource id [" + id + "]");
        return new DbRes();
    }

    /// <summary>
    /// Parses a comma list such as "5:gold,10:wood" into two entries appended to lst; a piece
    /// without exactly one ':' is skipped.
    /// </summary>
    public static void Parse(string src, List<DbRes> lst, bool needCfg)
    {
        string[] ss = src.Split(',');
        for (int i = 0; i < ss.Length; i++)
        {
            string[] sv = ss[i].Split(':');
            if (sv.Length == 2)
            {
                // When needCfg is true the Resources indexer is used without a ContainsKey check,
                // so an unknown id throws; when false, Cfg stays null.
                DbRes itm = needCfg ? new DbRes
                {
                    Id = sv[1],
                    Val = Helper.Parse(sv[0], -1),
                    Cfg = DataStorage.Resources[sv[1]]
                } : new DbRes {Id = sv[1], Val = Helper.Parse(sv[0], -1)};
                lst.Add(itm);
            }
        }
    }

    #endregion

    /// <summary>
    /// Delegates to the resource config, so the DbRes must have a non-null Cfg, which an empty
    /// DbRes lacks.
    /// </summary>
    public int GetBuyPriceFor(int count)
    {
        return Cfg.GetBuyPriceFor(count);
    }
}

/// <summary>
/// One limit step: from player level Level on, up to Count items are allowed.
/// </summary>
public struct DbAvailables
{
    public int Level;
    public int Count;

    public DbAvailables(int level, int count)
    {
        Level = level;
        Count = count;
    }

    /// <summary>
    /// "1:5,3:10" gives (Level 1, Count 5) and (Level 3, Count 10); pieces without exactly one ':'
    /// are skipped.
    /// </summary>
    public static void Parse(string src, List<DbAvailables> lst)
    {
        string[] ss = src.Split(',');
        for (int i = 0; i < ss.Length; i++)
        {
            string[] sv = ss[i].Split(':');
            if (sv.Length == 2)
            {
                DbAvailables itm = new DbAvailables();
                {
                    itm.Level = Helper.Parse(sv[0], -1);
                    itm.Count = Helper.Parse(sv[1], -1);
                }
                lst.Add(itm);
            }
        }
    }

    /// <summary>
    /// Reads "level" and "quantity" from each element, with 0 for a missing key.
    /// </summary>
    public static void AddInList(JSONArray array, List<DbAvailables> list)
    {
        for (int i = 0; i < array.Count; ++i)
        {
            DbAvailables dbAvailables = new DbAvailables
            {
                Level = array[i].GetInt("level", 0),
                Count = array[i].GetInt("quantity", 0)
            };
            list.Add(dbAvailables);
        }
    }
}

public class DbGarbage
{
    //Цена за избавление от 1 куска мусора
    public DbRes ClearingPrice;

    public void Load(xmlNode node)
    {
        // The XML form reads an "amount:id" string through DbRes.Create(string).
        ClearingPrice = DbRes.Create(node.GetChild("clearingNeedRes").GetKey("value"));
    }

    public void Load(JSONNode node)
    {
        // The JSON form reads the type and value separately; an unknown type is logged and gives
        // an empty DbRes.
        ClearingPrice = DbRes.Create(node.GetKey("type", string.Empty), node.GetInt("value", 0));
    }
}

/// <summary>
/// Shop data for an object: category, priority, level-based quantity limits and a price list
/// indexed by purchase number.
/// </summary>
public class DbStore
{
    /// <summary>
    /// категории в магазине
    /// </summary>
    public ShopCategory Category;

    public int Priority;
    /// <summary>
    /// Доступное количество (уровень игрока:макс количество)
    /// </summary>
    public List<DbAvailables> Available = new List<DbAvailables>();

    public List<DbRes> Prices = new List<DbRes>();

    public void Load(xmlNode node)
    {
        DbAvailables.Parse(node.GetChild("availableQuantity").GetKey("value"), Available);
        DbRes.Parse(node.GetChild("cost").GetKey("value"), Prices, true);
        Category = node.GetChild("category").GetEnum<ShopCategory>("value", ShopCategory.Last);
        Priority = node.GetChild("priority").GetInt("value", 0);
    }

    /// <summary>
    /// Both lists come from the same "availability" array, so each element carries level and
    /// quantity for Available and type and value for Prices.
    /// </summary>
    public void Load(JSONNode node)
    {
        DbAvailables.AddInList(node.GetArray("availability"), Available);
        DbRes.AddInList(node.GetArray("availability"), Prices);

        // A missing or unrecognised category falls back to ShopCategory.Last.
        Category = node.GetEnum<ShopCategory>("category", ShopCategory.Last);
        Priority = node.GetInt("priority", 0);
    }

    /// <summary>
    /// Assumes Available is ordered by Level ascending and keeps the count of the last step at or
    /// below the level: with (1,5),(3,10),(5,20), level 4 gives 10 and level 0 gives 0.
    /// </summary>
    public int GetLimit(int level)
    {
        int res = 0;
        for (int i = 0; i < Available.Count; ++i)
        {
            if (Available[i].Level > level)
            {
                break;
            }
            res = Available[i].Count;
        }
        return res;
    }

    /// <summary>
    /// Takes the last step's count, so Available must not be empty.
    /// </summary>
    public int GetMaxLimit()
    {
        return Available[Available.Count - 1].Count;
    }

    /// <summary>
    /// Returns the count of the first step above the level, or the last step's count if none is
    /// higher: with (1,5),(3,10),(5,20), level 3 gives 20 and level 6 gives 20.
    /// </summary>
    public int GetNextLimit(int level)
    {
        int res = 0;
        for (int i = 0; i < Available.Count; ++i)
        {
            res = Available[i].Count;
            if (Available[i].Level > level)
            {
                break;
            }
        }
        return res;
    }

    /// <summary>
    /// Returns the level of the next step above the given one, or the given level itself when none
    /// is higher: with steps at 1, 3 and 5, level 4 gives 5 and level 6 gives 6.
    /// </summary>
    public int GetLevelLimit(int level)
    {
        for (int i = 0; i < Available.Count; ++i)
        {
            if (Available[i].Level > level)
            {
                return Available[i].Level;
            }
        }
        return level;
    }

    /// <summary>
    /// Indices past the end reuse the last price and negative indices use the first, so with three
    /// prices idx 7 gives Prices[2]; Prices must not be empty.
    /// </summary>
    public DbRes GetPriceFor(int idx)
    {
        if (idx >= Prices.Count)
        {
            return Prices[Prices.Count - 1];
        }
        if (idx < 0)
        {
            idx = 0;
        }
        return Prices[idx];
    }
}

/// <summary>
/// Corral data: the animal type it holds, how many slots are free and the prices of further slots.
/// </summary>
public class DbAnimalCorral
{
    private string TypeId; //ид типа животного
    public int FreeSlotsCount; //кол-во бесплатных ячеек (надо будет обобщить - слоты есть и у крафтера и у загонов животных... может в базовый класс?)
    public List<DbRes> SlotPrice = new List<DbRes>();

    public void Load(xmlNode node)
    {
        TypeId = node.GetChild("animal").GetKey("type");
        DbRes.Parse(node.GetChild("animal").GetKey("cost"), SlotPrice,true);
        FreeSlotsCount = node.GetChild("animal").GetInt("count");
    }

    /// <summary>
    /// Reads everything from the nested "animal" node, so that node must be present; the costs go
    /// through the Resources lookup.
    /// </summary>
    public void Load(JSONNode node)
    {
        JSONNode animal = node.GetNode("animal");
        DbRes.AddInList(animal.GetArray("cost"), SlotPrice);
        TypeId = animal.GetKey("type", string.Empty);
        FreeSlotsCount = animal.GetInt("count", 0);
    }

    /// <summary>
    /// Indexer lookup in DataStorage.Animals, so an unknown or empty TypeId throws
    /// KeyNotFoundException.
    /// </summary>
    public DbAnimal GetAnimal()
    {
        return DataStorage.Animals[TypeId];
    }
}

public class DbCrafter
{
	/// <summary>
	/// кол-во бесплатных ячеек
	/// </summary>
	public int FreeSlotsCount;

    public List<string> Items = new List<string>(); //перечисление производимых ресурсов

    /// <summary>
    /// Стоимости ячейки крафта
    /// </summary>
    public List<DbRes> SlotPrice = new List<DbRes>();

    /// <summary>
    /// The XML path replaces Items with a new list split on commas.
    /// </summary>
    public void Load(xmlNode node)
    {
        Items = node.GetChild("producedResources").GetKey("value").Split(',').ToList();
        DbRes.Parse(node.GetChild("costSlots").GetKey("value"), SlotPrice,true);
        FreeSlotsCount = node.GetChild("countFreeSlots").GetInt("value");
    }

    /// <summary>
    /// The JSON path appends to Items instead of replacing it, so loading the same instance twice
    /// duplicates the produced resources.
    /// </summary>
    public void Load(JSONNode node)
	{
        Items.AddRange(node.GetStrArray("producedResources", string.Empty, 1));
        DbRes.AddInList(node.GetArray("costSlots"), SlotPrice);
        FreeSlotsCount = node.GetInt("countFreeSlots", 0);
    }

    /// <summary>
    /// получить цену для следующей ячейки
    /// если idx привысит кол-во записей, то цену последней записи
    /// </summary>
    public DbRes GetPriceFor(int idx)
    {
        // With three slot prices, idx 5 returns SlotPrice[2]; negative indices are not clamped,
        // and SlotPrice must not be empty.
        if (idx >= SlotPrice.Count)
        {
            return SlotPrice[SlotPrice.Count - 1];
        }
        return SlotPrice[idx];
    }
}

/// <summary>
/// Storage capacity, which grows by CapInc for each storage upgrade level, and the resource costs
/// of upgrading.
/// </summary>
public class DbStorage
{
    /// <summary>
    /// Вместимость
    /// </summary>
    public int Capacity;

    /// <summary>
    /// Увеличение вместимости на один уровень
    /// </summary>
    public int CapInc;

    /// <summary>
    /// Стоимость прокачки (1)
    /// </summary>
    public List<DbRes> UpCost = new List<DbRes>();

    /// <summary>
    /// Стоимость прокачки (2+)
    /// </summary>
    public List<DbRes> UpCostInc = new List<DbRes>();

    public void Load(xmlNode node)
    {
        xmlNode res = node.GetChild("capacity");
        Capacity = res.GetInt("value");
        CapInc = res.GetInt("increase");

        res = node.GetChild("upgrade");
        DbRes.Parse(res.GetKey("cost"), UpCost, true);
        DbRes.Parse(res.GetKey("costIncrease"), UpCostInc, true);
    }

    /// <summary>
    /// The capacity and upgrade nodes must both exist; the cost arrays go through the Resources
    /// lookup.
    /// </summary>
    public void Load(JSONNode node)
	{
        JSONNode capacity = node.GetNode("capacity");
        Capacity = capacity.GetInt("value", 0);
        CapInc = capacity.GetInt("increase", 0);

        JSONNode upgrade = node.GetNode("upgrade");
        DbRes.AddInList(upgrade.GetArray("cost"), UpCost);
        DbRes.AddInList(upgrade.GetArray("costIncrease"), UpCostInc);
    }

    /// <summary>
    /// Base capacity plus one increase per storage level: Capacity 100, CapInc 50 and level 2 give
    /// 100 + 2 * 50 = 200; DataStorage.User must be set.
    /// </summary>
    public int GetCapacity()
    {
        return Capacity + DataStorage.User.StorageThing.Level * CapInc;
    }
}

public class DbAnimal
{
    public string Id;
    /// <summary>
    /// Holds a single produced resource; both loaders add exactly one entry per call.
    /// </summary>
    public List<string> Items = new List<string>(); //что производит
    public string needFeed;
    public DbLocalized Localized; //название
    public DbGraphics Graphics;

    public void Load(xmlNode node)
    {
        Id = node.GetKey("id");
        needFeed = node.GetKey("needFeed");
        Items.Add(node.GetKey("producedResource"));
        // Localized and Graphics are struct fields, so calling Load on them fills the stored
        // fields in place.
        Localized.Load(node.GetChild("localizationKeys"));
        Graphics.Load(node.GetChild("graphics"));
    }
    /// <summary>
    /// Missing string keys become empty strings; a missing graphics node leaves Graphics at its
    /// defaults.
    /// </summary>
    public void Load(JSONNode node)
    {
        Id = node.GetKey("id", string.Empty);
        needFeed = node.GetKey("needFeed", string.Empty);
        Items.Add(node.GetKey("producedResource", string.Empty));
        Localized.Load(node.GetNode("localizationKeys"));
        Graphics.Load(node.GetNode("graphics"));
    }
}
