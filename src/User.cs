/*
 * Holds one player's saved state in memory and converts it to and from two JSON blobs. The state
 * covers resources, map objects, crafts, achievements, orders, keepers, combat chests and
 * settings. The main profile carries everything except decoration and garbage map objects, which
 * go in a separate decoration blob. SetUserDataModel clears every list and must run before
 * SetDecorationModel, which appends to Things. Each loader sets its own flag, and
 * VereficationLoadingData checks both. GainReward adds to the private resource list and also
 * drives level-ups through the "xp" resource and the level table. VIP is an absolute end timestamp
 * that rescales craft and order timers when it starts or lapses, and saves go through the
 * TimeSaveGame component unless ReadOnly is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CmdNet;
using Combat;
using ManagerTasks;

using Quests;
using UnityEngine;
using UnityEngine.Events;

using utils;

public class User
{
    /// <summary>
    /// The only save version the loader accepts besides 0. A profile with any other version is
    /// thrown away by SetUserDataModel and replaced with NewGame. Wipe sets the version one below
    /// this, so the next load after a save resets the player.
    /// </summary>
    private const int LastUserVer = 14;
    /// <summary>
    /// Owns the order list and order generation, and receives this user as a back-reference in the
    /// constructor.
    /// </summary>
    private readonly WorkUserOrders _workUserOrders;
    public readonly List<UserAchiev> Achievs = new List<UserAchiev>();
    public readonly List<UserAnimalFarm> AnimalBreeding = new List<UserAnimalFarm>();
    public readonly List<UserChunk> Chunks = new List<UserChunk>();
    public readonly List<Combat.UserCombatChest> CombatChests = new List<Combat.UserCombatChest>();
    public readonly List<UserCraft> Crafts = new List<UserCraft>();
    public readonly List<UserIcon> Icons = new List<UserIcon>();
    public readonly List<UserKeeper> Keepers = new List<UserKeeper>();
    public readonly List<QuestLine> QuestLines = new List<QuestLine>();
    private readonly List<DbRes> _storage = new List<DbRes>();
    public int Hearts;
    public long HeartsTimer;
    public int LatesVersionClient = 11;
    public long LastSession;
    private string _userName;
    public int UserId;
    public List<DbMapObjAvatar> Things = new List<DbMapObjAvatar>();
    /// <summary>
    /// Set by SetUserDataModel, SetDecorationModel or NewGame, and read together by
    /// VereficationLoadingData.
    /// </summary>
    private bool _loadingUserData;
    private bool _loadingDecorationData;

    private int _ver;
    private string _iconId;
    public TutorialABEnum TutorialAb;
    public TutorialPos TutorPos;
    /// <summary>
    /// When true, SaveGame and NeedSaveGame return without saving.
    /// </summary>
    public bool ReadOnly;
    public string SaveGameToString;

    private string _promoCode;

    /// <summary>
    /// Counter behind GetNextUid; it is stored in the profile and reset to 0 by NewGame.
    /// </summary>
    private int _uid;
    /// <summary>
    /// Absolute timestamp at which VIP ends. GetVipTimer sets it to -1 once it notices the end has
    /// passed.
    /// </summary>
    private long _vipTimer;

    /// <summary>
    /// Language as an int cast of SystemLanguage. -1 in a saved profile means "use the current
    /// language".
    /// </summary>
    private int _lang;

    private int _uniqueId;
    private bool _music = true;

    private bool _sound = true;

    public int Level;
    /// <summary>
    /// Percentage that AddVipToTime uses to shorten or lengthen durations. Only the profile changes
    /// it from 30.
    /// </summary>
    private int _vipPercent = 30;
    public int MatchNumber = 1;

    public bool IsPVPTutorialEnable = true;

    /// <summary>
    /// These four lists are copied element by element into and out of the profile, and cleared by
    /// ClearData.
    /// </summary>
    public List<bool> UsedOffers = new List<bool>();
    public List<long> OffersTimers = new List<long>();

    public List<bool> UsedDonats = new List<bool>();
    public List<long> DonatsTimers = new List<long>();

    /// <summary>
    /// Not written to the profile. It is rebuilt on every load or new game with "offer_window" set
    /// to false.
    /// </summary>
    public Dictionary<string, bool> ShowedPopups = new Dictionary<string, bool>();

    public User()
    {
        _workUserOrders = new WorkUserOrders(this);
    }

    public string UserName
    {
        get { return _userName; }
        // Assigning a name sends it to the server when it is non-empty, then saves the game.
        set
        {
            _userName = value;
            SaveUserName();
            SaveGame();
        }
    }

    public string IconId
    {
        get { return _iconId; }
        // Assigning an icon always sends the icon command and then saves, even when the value is
        // unchanged.
        set
        {
            _iconId = value;
            SaveIcon();
            SaveGame();
        }
    }

    public string PromoCode
    {
        get { return _promoCode; }

        set { _promoCode = value; }
    }

    public int CombatRating { get; set; }

    /// <summary>
    /// Only the reputation rating is read from and written to the profile; this PvP rating is only
    /// cleared by NewGame.
    /// </summary>
    public UserRatingModel UserPvpRating = new UserRatingModel();

    public UserRatingModel UserReputationRating = new UserRatingModel();

    /// <summary>
    /// Rebuilds the whole state from a profile JSON and returns its stored timestamp. It returns -1
    /// after starting a new game when the string is empty or the version is rejected. Crafts,
    /// achievements and keepers whose ids are missing from DataStorage are dropped. Map objects
    /// with an unknown model are logged and kept with no model.
    /// </summary>
    public long SetUserDataModel(string model)
    {
        // Clearing first keeps entries from a previous session or a previous load out of the lists
        // filled below.
        ClearData();

        if (string.IsNullOrEmpty(model))
        {
            NewGame();

            return -1;
        }

        var userData = UserModel.Get(model);

        _vipPercent = userData.VipPercent;
        _vipTimer = userData.VipTimer;
        _lang = userData.Lang;

        // -1 means no saved language, so the current one is kept.
        if (_lang == -1)
        {
            _lang = (int) Lang.Instance.CurLang;
        }

        // The language is applied before the version check, so even a rejected profile changes it.
        Lang.Instance.SetLang((SystemLanguage) _lang);

        _ver = userData.Version;

        Level = userData.Level;
        _uid = userData.Uid;

        _userName = userData.UserName;
        
        _uniqueId = userData.UniqueId;
        CombatRating = userData.CombatRating;
        UserReputationRating = userData.UserReputationRating;
        Music = userData.Music;
        Sound = userData.Sound;
        Hearts = userData.Hearts;
        HeartsTimer = userData.HeartsTimer;
        LastSession = userData.LastSession;
        PromoCode = userData.PromoCode;
        MatchNumber = userData.Match3Uid;
        TutorialAb = (TutorialABEnum)userData.TutorialAB;
        IsPVPTutorialEnable = userData.IsPVPTutorialEnable;
        
        foreach (var usedOffersItem in userData.UsedOffers)
        {
            UsedOffers.Add(usedOffersItem);
        }
        
        foreach (var offersTimersItem in userData.OffersTimers)
        {
            OffersTimers.Add(offersTimersItem);
        }
        
        foreach (var usedDonatsItem in userData.UsedDonats)
        {
            UsedDonats.Add(usedDonatsItem);
        }
        
        foreach (var donatsTimersItem in userData.DonatsTimers)
        {
            DonatsTimers.Add(donatsTimersItem);
        }

        // ClearData removed every popup flag, so this default is added back on each load.
        if (!ShowedPopups.ContainsKey("offer_window"))
        {
            ShowedPopups.Add("offer_window", false);
        }

        // TutorPos is stored as a nested JSON string inside the profile.
        if (!string.IsNullOrEmpty(userData.TutorPos))
        {
            TutorPos = JsonUtility.FromJson<TutorialPos>(userData.TutorPos);
        }
        else
        {
            TutorPos = new TutorialPos();
        }

        _iconId = userData.IconId;

        // A version of 0 or exactly LastUserVer passes. For example, a saved 13 triggers NewGame,
        // while 14 or 0 continue. Fields already read above that NewGame does not reset survive
        // the reset, such as the VIP timer, language, promo code, hearts timer and last session.
        if (_ver != 0 && _ver != LastUserVer)
        {
            NewGame();
            return -1;
        }

        foreach (var dbResModel in userData.Storage)
        {
            _storage.Add(DbRes.Create(dbResModel.Id, dbResModel.Val));
        }

        foreach (var userChunkModel in userData.Chunks)
        {
            Chunks.Add(new UserChunk {IdChunk = userChunkModel.IdChunk});
        }

        foreach (var userCraftModel in userData.Crafts)
        {
            if (DataStorage.Resources.ContainsKey(userCraftModel.Id))
            {
                Crafts.Add(new UserCraft
                {
                    Model = DataStorage.Resources[userCraftModel.Id],
                    Avatar = userCraftModel.Avatar,
                    Timer = userCraftModel.Timer
                });
            }
        }

        foreach (var questLineModel in userData.QuestLines)
        {
            QuestLines.Add(new QuestLine
            {
                QuestLineId = questLineModel.QuestLineId,
                CountCompleteQuest = questLineModel.CountCompleteQuest
            });
        }

        foreach (var userAchievModel in userData.Achievs)
        {
            if (DataStorage.Achievs.ContainsKey(userAchievModel.Id))
            {
                var userAchiev = new UserAchiev();
                userAchiev.Model = DataStorage.Achievs[userAchievModel.Id];
                userAchiev.Progress = userAchievModel.Progress;
                // Writes by index, so Rewarded must already have at least Rewardeds.Count slots.
                for (var i = 0; i < userAchievModel.Rewardeds.Count; i++)
                {
                    userAchiev.Rewarded[i] = userAchievModel.Rewardeds[i];
                }

                Achievs.Add(userAchiev);
            }
        }

        // Runs after achievements are loaded, so the session-bound achievement types are cropped
        // on every profile load.
        ClearSessionAchievs();
        foreach (var avatarModel in userData.AvatarModels)
        {
            var avatarObj = new DbMapObjAvatar();
            avatarObj.Id = avatarModel.Id;
            avatarObj.Pos = Location.ToLocation(avatarModel.Position);
            avatarObj.Timer = avatarModel.Timer;
            avatarObj.ValidationTimer();

            if (DataStorage.MapObjs.ContainsKey(avatarModel.Model))
            {
                avatarObj.Model = DataStorage.MapObjs[avatarModel.Model];
            }
            else
            {
                Helper.LogError($"can not find map object with id: [{avatarModel.Model}]");
            }

            // Slots are restored only for craft models. Level is restored only when the model was
            // found.
            if (avatarObj.Model != null)
            {
                if (avatarObj.Model.Craft != null)
                {
                    avatarObj.Slots = avatarModel.Slots;
                }

                avatarObj.Level = avatarModel.Level;
            }

            Things.Add(avatarObj);
        }

        foreach (var userOrderModel in userData.Orders)
        {
            var userOrder = new UserOrder();
            // Looks up the customer by id; it is null when no customer matches.
            userOrder.Customer = DataStorage.Customers.FirstOrDefault(x => x.Id == userOrderModel.CustomerId);
            userOrder.Timer = userOrderModel.Timer;
            userOrder.InBoat = userOrderModel.InBoat;
            userOrder.FirstTimeViewOrder = userOrderModel.FirstTimeViewOrder;

            foreach (var dbResModel in userOrderModel.DbResModels)
            {
                var task = DbRes.Create(dbResModel.Id, dbResModel.Val);
                userOrder.Tasks.Add(task);
            }

            _workUserOrders.Orders.Add(userOrder);
        }

        foreach (var userIconModel in userData.Icons)
        {
            Icons.Add(new UserIcon
            {
                IdAvatar = userIconModel.IdAvatar
            });
        }

        foreach (var animalModel in userData.Animals)
        {
            AnimalBreeding.Add(new UserAnimalFarm
            {
                Avatar = animalModel.Avatar,
                Model = animalModel.Model
            });
        }

        foreach (var combatChestModel in userData.CombatChest)
        {
            CombatChests.Add(new UserCombatChest(combatChestModel));
        }

        // A profile with fewer than four chests has all of them reset and CombatRating set back to
        // 1200, overriding the value read above.
        if (CombatChests.Count < 4)
        {
            InitCombatParam();
        }

        foreach (var combatKeeperModel in userData.Keepers)
        {
            if (DataStorage.Keepers.ContainsKey(combatKeeperModel.Id))
            {
                var userKeeper = new UserKeeper
                {
                    Model = DataStorage.Keepers[combatKeeperModel.Id],
                    Expa = combatKeeperModel.Expa
                };

                // The level is applied after experience has been set on the keeper.
                userKeeper.SetLevel(combatKeeperModel.Level);

                Keepers.Add(userKeeper);
            }
        }

        // Adds entries for activated achievements the profile lacked, and syncs level achievements
        // to Level.
        CheckAchievs();
        _workUserOrders.RefreshOrders();

        // Picks the first object whose model has storage; it is null when there is none.
        // SetDecorationModel repeats this search after appending.
        StorageThing = Things.Find(x => x.Model != null && x.Model.Storage != null);

        // Only the profile flag is set here; the decoration flag waits for SetDecorationModel.
        _loadingUserData = true;

        // A non-NONE startup setting overrides the saved tutorial group.
        if (theGame.Startup.TutorialAb != TutorialABEnum.Tutorial_NONE)
        {
            TutorialAb = theGame.Startup.TutorialAb;
        }

        return userData.TimeStamp;
    }

    /// <summary>
    /// Serializes the state with the given timestamp into profile JSON. The language comes from the
    /// live Lang instance, not from _lang.
    /// </summary>
    public string GetUserDataModel(long timeStamp)
    {
        var userData = new UserModel();
        userData.TimeStamp = timeStamp;
        userData.VipPercent = _vipPercent;
        userData.VipTimer = _vipTimer;
        userData.Lang = (int) Lang.Instance.CurLang;
        userData.Level = Level;
        userData.UserName = UserName;
        userData.Version = _ver;
        userData.Uid = _uid;
        userData.UniqueId = _uniqueId;
        userData.Music = _music;
        userData.Sound = Sound;
        userData.IconId = IconId;
        userData.UserReputationRating = UserReputationRating;
        userData.Match3Uid = MatchNumber;
        userData.Hearts = Hearts;
        userData.HeartsTimer = HeartsTimer;
        userData.LastSession = LastSession;
        userData.PromoCode = PromoCode;
        userData.CombatRating = CombatRating;
        userData.TutorialAB = (int)TutorialAb;
        userData.IsPVPTutorialEnable = IsPVPTutorialEnable;

        foreach (var usedOffersItem in UsedOffers)
        {
            userData.UsedOffers.Add(usedOffersItem);
        }
        
        foreach (var offersTimersItem in OffersTimers)
        {
            userData.OffersTimers.Add(offersTimersItem);
        }
        
        foreach (var usedDonatsItem in UsedDonats)
        {
            userData.UsedDonats.Add(usedDonatsItem);
        }
        
        foreach (var donatsTimersItem in DonatsTimers)
        {
            userData.DonatsTimers.Add(donatsTimersItem);
        }

        
        userData.TutorPos = JsonUtility.ToJson(TutorPos);

        foreach (var userAchiev in Achievs)
        {
            var userAchivModel = new UserAchievModel();
            userAchivModel.Id = userAchiev.Model.Id;
            userAchivModel.Progress = userAchiev.Progress;
            userAchivModel.Rewardeds.AddRange(userAchiev.Rewarded);
            userData.Achievs.Add(userAchivModel);
        }

        foreach (var userChunk in Chunks)
        {
            var userChunkModel = new UserChunkModel
            {
                IdChunk = userChunk.IdChunk
            };
            userData.Chunks.Add(userChunkModel);
        }

        foreach (var resStorage in _storage)
        {
            var resStorageModel = new DbResModel
            {
                Id = resStorage.Id,
                Val = resStorage.Val
            };
            userData.Storage.Add(resStorageModel);
        }

        foreach (var questLine in QuestLines)
        {
            var questLineModel = new QuestLineModel
            {
                QuestLineId = questLine.QuestLineId,
                CountCompleteQuest = questLine.CountCompleteQuest
            };
            userData.QuestLines.Add(questLineModel);
        }

        foreach (var userCraft in Crafts)
        {
            var userCraftModel = new UserCraftModel
            {
                Id = userCraft.Model.Id,
                Avatar = userCraft.Avatar,
                Timer = userCraft.Timer
            };
            userData.Crafts.Add(userCraftModel);
        }

        foreach (var avatarObj in Things)
        {
            // Decoration and garbage go to GetDecorationModel instead. Objects with no model are
            // written to neither blob, so they are gone after the next save and load.
            if (avatarObj.Model == null || avatarObj.Model.Type == MapObjType.Decoration ||
                avatarObj.Model.Type == MapObjType.Garbage)
            {
                continue;
            }

            var avatarModel = new DbMapObjAvatarModel();
            avatarModel.Id = avatarObj.Id;
            avatarModel.Model = avatarObj.Model.Id;
            avatarModel.Position = avatarObj.Pos.ToVector2();
            avatarModel.Slots = avatarObj.Slots;
            avatarModel.Timer = avatarObj.Timer;
            avatarModel.Level = avatarObj.Level;
            userData.AvatarModels.Add(avatarModel);
        }

        foreach (var userOrder in _workUserOrders.Orders)
        {
            var orderModel = new UserOrderModel();
            orderModel.CustomerId = userOrder.Customer.Id;
            orderModel.Timer = userOrder.Timer;
            orderModel.FirstTimeViewOrder = userOrder.FirstTimeViewOrder;
            orderModel.InBoat = userOrder.InBoat;
            foreach (var task in userOrder.Tasks)
            {
                var dbResModel = new DbResModel();
                dbResModel.Id = task.Id;
                dbResModel.Val = task.Val;
                orderModel.DbResModels.Add(dbResModel);
            }

            userData.Orders.Add(orderModel);
        }

        foreach (var userIcon in Icons)
        {
            userData.Icons.Add(new UserIconModel
            {
                IdAvatar = userIcon.IdAvatar
            });
        }

        // Always writes a fresh empty tutorial model; SetUserDataModel never reads this field.
        userData.UserTutorial = new UserTutorialModel();

        foreach (var userAnimal in AnimalBreeding)
        {
            userData.Animals.Add(new UserAnimalModel
            {
                Avatar = userAnimal.Avatar,
                Model = userAnimal.Model
            });
        }

        foreach (var combatChestInfo in CombatChests)
        {
            userData.CombatChest.Add(combatChestInfo.Get());
        }

        foreach (var userKeeper in Keepers)
        {
            var combatKeeperModel = new UserKeeperModel
            {
                Id = userKeeper.Model.Id,
                Level = userKeeper.LevelData.Level,
                Expa = userKeeper.Expa
            };

            userData.Keepers.Add(combatKeeperModel);
        }

        var json = JsonUtility.ToJson(userData);

        return json;
    }

    /// <summary>
    /// Appends the decoration objects to Things without clearing it. An empty string returns -1 and
    /// leaves the loaded flag unset. A blob with no objects starts a new game only when the profile
    /// brought no objects either; a farm with every decoration and garbage gone saves an empty list.
    /// </summary>
    public long SetDecorationModel(string model)
    {
        if (string.IsNullOrEmpty(model))
        {
            return -1;
        }

        var decorationData = UserDecorationModel.Get(model);

        if (decorationData.AvatarModels.Count <= 0 && Things.Count <= 0)
        {
            // NewGame clears Things and every other list, so it discards the profile already
            // loaded, not just decorations.
            NewGame();

            return -1;
        }

        foreach (var avatarModel in decorationData.AvatarModels)
        {
            var avatarObj = new DbMapObjAvatar();
            avatarObj.Id = avatarModel.Id;
            avatarObj.Pos = Location.ToLocation(avatarModel.Position);
            avatarObj.Timer = avatarModel.Timer;
            avatarObj.ValidationTimer();

            if (DataStorage.MapObjs.ContainsKey(avatarModel.Model))
            {
                avatarObj.Model = DataStorage.MapObjs[avatarModel.Model];
            }
            else
            {
                Helper.LogError($"can not find map object with id: [{avatarModel.Model}]");
            }

            if (avatarObj.Model != null)
            {
                if (avatarObj.Model.Craft != null)
                {
                    avatarObj.Slots = avatarModel.Slots;
                }

                avatarObj.Level = avatarModel.Level;
            }

            Things.Add(avatarObj);
        }

        // Searched again because the appended decoration objects may include the storage building.
        StorageThing = Things.Find(x => x.Model != null && x.Model.Storage != null);

        _loadingDecorationData = true;

        return decorationData.TimeStamp;
    }

    /// <summary>
    /// Serializes only decoration and garbage objects with the given timestamp.
    /// </summary>
    public string GetDecorationModel(long timeStamp)
    {
        var userData = new UserDecorationModel();
        userData.TimeStamp = timeStamp;

        foreach (var avatarObj in Things)
        {
            // The complement of the filter in GetUserDataModel; objects without a model are skipped by both.
            if (avatarObj.Model == null || (avatarObj.Model.Type != MapObjType.Decoration && avatarObj.Model.Type != MapObjType.Garbage))
            {
                continue;
            }

            var avatarModel = new DbMapObjAvatarModel();
            avatarModel.Id = avatarObj.Id;
            avatarModel.Model = avatarObj.Model.Id;
            avatarModel.Position = avatarObj.Pos.ToVector2();
            avatarModel.Slots = avatarObj.Slots;
            avatarModel.Timer = avatarObj.Timer;
            avatarModel.Level = avatarObj.Level;
            userData.AvatarModels.Add(avatarModel);
        }

        var json = JsonUtility.ToJson(userData);

        return json;
    }

    /// <summary>
    /// True only after both blobs have loaded, or after NewGame, which sets both flags.
    /// </summary>
    public bool VereficationLoadingData()
    {
        return _loadingDecorationData && _loadingUserData;
    }

    /// <summary>
    /// Resets the player to the starting state from DataStorage constants. It then saves right away
    /// through TimeSaveGame without checking ReadOnly.
    /// </summary>
    public void NewGame()
    {
        ClearData();
        _ver = LastUserVer;
        Level = DataStorage.Constants.PlayerStart.Level;
        _music = true;
        _sound = true;

        _loadingDecorationData = true;
        _loadingUserData = true;

        Hearts = DataStorage.Constants.Hearts.DefaultCount;

        _iconId = string.Empty;
        _userName = string.Empty;

        _uid = 0;
        _uniqueId = 0;
        UserReputationRating.Clear();
        UserPvpRating.Clear();

        // A roll of 1 turns the tutorial off and any other result turns it on. A non-NONE startup
        // setting then overrides the roll.
        TutorialAb = Helper.SyncRand(0, 2) == 1 ? TutorialABEnum.Tutorial_NONE : TutorialABEnum.Tutorial_ACTIVE;
        
        if (theGame.Startup.TutorialAb != TutorialABEnum.Tutorial_NONE)
        {
            TutorialAb = theGame.Startup.TutorialAb;
        }
        IsPVPTutorialEnable = theGame.Startup.IsPVPTutorialEnable;
        
        TutorPos = new TutorialPos();

        if (!ShowedPopups.ContainsKey("offer_window"))
        {
            ShowedPopups.Add("offer_window", false);
        }

        for (var i = 0; i < DataStorage.Constants.PlayerStart.Res.Count; i++)
        {
            // Each starting resource is copied, so spending changes the copy, not the constant
            // table.
            _storage.Add(DataStorage.Constants.PlayerStart.Res[i].Copy());
        }

        foreach (var mapAvatarPair in DataStorage.MapAvatars)
        {
            Things.Add(mapAvatarPair.Value);
        }

        CheckAchievs();
        _workUserOrders.RefreshOrders();
        StorageThing = Things.Find(x => x.Model.Storage != null);
        // Creates four empty combat chests and sets the rating to 1200.
        InitCombatParam();

        theGame.TheGame.GetComponent<theGame.TimeSaveGame>().Save();
    }

    /// <summary>
    /// Empties every list and dictionary, but leaves scalar fields such as Level, timers and ids as
    /// they are.
    /// </summary>
    private void ClearData()
    {
        _storage.Clear();
        Things.Clear();
        Crafts.Clear();
        Achievs.Clear();
        Keepers.Clear();
        QuestLines.Clear();
        _workUserOrders.Orders.Clear();
        AnimalBreeding.Clear();
        Chunks.Clear();
        Icons.Clear();
        CombatChests.Clear();
        
        OffersTimers.Clear();
        UsedOffers.Clear();
        DonatsTimers.Clear();
        UsedDonats.Clear();

        ShowedPopups.Clear();
    }

    public void Wipe()
    {
        // Only lowers the stored version. The reset happens on the next SetUserDataModel, after a
        // save has written this version.
        _ver = LastUserVer - 1;
    }

    /// <summary>
    /// Does nothing when ReadOnly is set or the TimeSaveGame component is missing. Decorations are
    /// saved only on request.
    /// </summary>
    public void SaveGame(bool saveDecoration = false)
    {
        if (ReadOnly) return;

        if (theGame.TheGame.GetComponent<theGame.TimeSaveGame>() != null)
        {
            theGame.TheGame.GetComponent<theGame.TimeSaveGame>().Save();

            if (saveDecoration)
            {
                theGame.TheGame.GetComponent<theGame.TimeSaveGame>().SaveDecoration();
            }
        }
    }
    
    /// <summary>
    /// Unlike SaveGame, this does not check that the component exists; onComplete is passed through
    /// to it.
    /// </summary>
    public void NeedSaveGame(UnityAction<string> onComplete = null)
    {
        if (ReadOnly) return;

        theGame.TheGame.GetComponent<theGame.TimeSaveGame>().NeedSaveGame(onComplete);
    }

    public bool LoadLocalGame()
    {
        var res = theGame.TheGame.GetComponent<theGame.TimeSaveGame>().LoadLocalGame();
        // Session-bound achievements are cropped after a local load, the same as after a profile
        // load.
        ClearSessionAchievs();
        return res;
    }

    public void SaveIcon()
    {
        new CmdSendUserIcon().DoIt();
    }

    public void SaveUserName()
    {
        if (!string.IsNullOrEmpty(UserName))
        {
            new CmdSendUserName().DoIt();
        }
    }

    public void SaveReputationAndLevel()
    {
        new CmdSendUserLevel().DoIt();
    }

    /// <summary>
    /// Returns the first entry with a matching id. Otherwise it returns the shared EmptyDbRes, and
    /// callers such as GainReward detect a miss by comparing Id.
    /// </summary>
    public DbRes GetRes(string id)
    {
        for (var i = 0; i < _storage.Count; i++)
        {
            if (_storage[i].Id == id)
            {
                return _storage[i];
            }
        }

        return DbRes.EmptyDbRes;
    }

    public void PayRes(DbRes price)
    {
        PayRes(price.Id, price.Val);
    }

    /// <summary>
    /// Subtracts from the first matching entry with no lower bound, so the balance can go negative.
    /// An unknown type changes nothing. A negative val adds to the balance instead.
    /// </summary>
    public void PayRes(string type, int val)
    {
        for (var i = 0; i < _storage.Count; i++)
        {
            if (_storage[i].Id == type)
            {
                _storage[i].Val -= val;

                if (_storage[i].IsReal && val > 0)
                {
                    SoundExtention.PlaySound(ScreenManager.CurManager.gameObject, string.Empty, "boost_crystal");
                }

                break;
            }
        }

        if (type == "diamond")
        {
            Debug.Log("pay ress real := " + val);
        }
    }

    /// <summary>
    /// Checks the level, then each req and each price entry against stock, but deducts only the
    /// price. For example, with req xp 50, price gold 10, 60 xp and 10 gold, it pays 10 gold and
    /// leaves xp at 60. Each entry is checked against the full stock, so two gold-10 price entries
    /// pass with 15 gold and leave -5.
    /// </summary>
    public bool PayOrder(List<DbPrice> req, List<DbPrice> price, int level)
    {
        if (Level < level)
        {
            Debug.Log("error_level_not_enoght");
            return false;
        }

        foreach (var r in req)
        {
            var have = GetRes(r.TypeValue);
            if (have.Val < r.CountValue)
            {
                Debug.Log("error_" + r.TypeValue + "_not_enoght");
                return false;
            }
        }

        foreach (var p in price)
        {
            var have = GetRes(p.TypeValue);
            if (have.Val < p.CountValue)
            {
                Debug.Log("error_" + p.TypeValue + "_not_enoght");
                return false;
            }
        }

        foreach (var p in price)
        {
            PayRes(p.TypeValue, p.CountValue);
        }
        Debug.Log("pay_order_ok");
        return true;
    }

    public void SellItem(DbMapObjAvatar item)
    {
        // Gold is paid before removal because GetGoldForItem counts the item itself among the
        // owned objects.
        GainReward("gold", GetGoldForItem(item));
        Things.Remove(item);
    }

    public int GetGoldForItem(DbMapObjAvatar item)
    {
        // Asks for the price tier at the owned count minus one, so with three owned it uses tier
        // 2. A real-currency price is converted through DiamondCost.
        var priceRes = item.Model.Store.GetPriceFor(DataStorage.User.CountMapObjects(item.Model) - 1);
        var price = priceRes.IsReal ? DataStorage.Constants.DiamondCost.GetVal(priceRes.Val) : priceRes.Val;
        // The refund is 75%, truncated. For example, 201 becomes 150.
        int gold = (int) (price * 0.75f);
        return gold;
    }

    public void GainChunk(string id)
    {
        // Adds the chunk even if that id is already present.
        Chunks.Add(new UserChunk {IdChunk = id});
    }

    /// <summary>
    /// Adds val to a resource, creating it from DataStorage.Resources if it is new. A new resource
    /// with NeedHint opens its info screen after a wait of 1, or adds to the info screen already
    /// shown. Storage-counted resources raise an exchange event. Reputation is sent to the server.
    /// </summary>
    public void GainReward(string id, int val)
    {
        Debug.Log("id := " + id + " val := " + val);
        DbRes res = GetRes(id);
        if (res.Id != id)
        {
            res = new DbRes {Id = id, Val = val, Cfg = DataStorage.Resources[id]};
            _storage.Add(res);

            if (res.Cfg.Options.NeedHint)
            {
                new TweenWait(1, x =>
                    {
                        if (ScreenManager.CurManager.CurScreen.name == "info")
                        {
                            ScreenManager.CurManager.GetScreen<ResInfoWnd>().AddRes(id);
                        }
                        else
                        {
                            ScreenManager.CurManager.SwitchScreen("info " + id);
                        }
                    }, null).DoAlive();
            }
        }
        else
        {
            res.Val += val;
        }

        if (res.Cfg.Options.InStorage > 0)
        {
            ExchangeManager.SendEvent(null, Exchange.Storage.ToString(), val, id);
        }

        SendToServerNewData(res, val);
        
        // Raises at most one level per call. The level reward then goes through GainReward again,
        // which can raise another level if the rewarded xp crosses the next cap.
        if (GetCurExpProgress() >= GetExpCap() && !DataStorage.User.IsLastLevel)
        {
            Debug.Log("gain level");
            DataStorage.User.Level++;
            new CmdSendUserLevel().DoIt();
            AddRewardNewLevel();
        }
    }

    public void AddRewardNewLevel()
    {
        // Reads the reward of the level just reached, because GainReward increments Level before
        // calling this.
        var resList = DataStorage.Constants.PlayerLevels[DataStorage.User.Level].Reward.Res;
        for (var i = 0; i < resList.Count; i++)
        {
            Debug.Log("id := " + resList[i].Id + " val := " + resList[i].Val);
            DataStorage.User.GainReward(resList[i].Id, resList[i].Val);
        }

        SaveGame();
    }

    public void SendToServerNewData(DbRes res, int val)
    {
        // Only reputation resources are reported; other resources produce no server command.
        if (res.IsRepa)
        {
            new CmdSendUserReputation(val).DoIt();
        }
    }

    /// <summary>
    /// Compares models by reference and counts every object on the map that uses the given model.
    /// </summary>
    public int CountMapObjects(DbMapObj building)
    {
        int count = 0;
        for (int i = 0; i < Things.Count; i++)
        {
            if (Things[i].Model == building)
            {
                count++;
            }
        }
        return count;
    }

    public int GetNextUid()
    {
        // Post-increment returns the current value, then advances. The first call after NewGame
        // returns 0.
        return _uid++;
    }

    public int GetUniqueId()
    {
        return _uniqueId++;
    }

    public IList<DbRes> Storage
    {
        get { return _storage; }
    }

    public DbMapObjAvatar StorageThing { get; private set; }

    /// <summary>
    /// Each storage-counted resource weighs Val times its InStorage factor. For example, 5 items of
    /// factor 1 plus 2 of factor 2 use 9, so a capacity of 50 leaves 41. The result goes negative
    /// when stock exceeds capacity.
    /// </summary>
    public int GetStorageFreePlace()
    {
        var total = 0;

        for (var i = 0; i < _storage.Count; i++)
        {
            if (_storage[i].Cfg.Options.InStorage > 0)
            {
                total += _storage[i].Val*_storage[i].Cfg.Options.InStorage;
            }
        }

        //find storage
        var stor = DataStorage.User.StorageThing;
        var cap = stor.Model.Storage.GetCapacity();

        return cap - total;
    }

    public int GetReputation()
    {
        // Uses the first reputation resource found; GetReputation returns 0 when none exists.
        var ind = _storage.FindIndex(g => g.IsRepa);
        
        Debug.Log($"index := {ind}");
        
        if (ind != -1)
        {
            return _storage[ind].Val;
        }

        return 0;
    }

    /// <summary>
    /// Replaces the whole quest list rather than merging, then saves.
    /// </summary>
    public void AddQuests(List<QuestLine> questLines)
    {
        QuestLines.Clear();
        QuestLines.AddRange(questLines);
        SaveGame();
    }

    public bool Music
    {
        get { return _music; }
        set { _music = value; }
    }

    public bool Sound
    {
        get { return _sound; }
        set { _sound = value; }
    }

    /// <summary>
    /// An icon counts as unlocked if the player owns it or if its configured price is null, meaning
    /// it is free.
    /// </summary>
    public bool IsUnlockIcon(string iconId)
    {
        var isUnclokIcon = Icons.FindIndex(g => g.IdAvatar == iconId) != -1;

        if (isUnclokIcon) return true;

        if (DataStorage.PlayerIcons.ContainsKey(iconId) && DataStorage.PlayerIcons[iconId].Price == null)
        {
            return true;
        }

        return false;
    }

    public DbPlayerIcon GetDbPlayerIcon(string iconId)
    {
        if (!string.IsNullOrEmpty(iconId) && DataStorage.PlayerIcons.ContainsKey(iconId))
        {
            return DataStorage.PlayerIcons[iconId];
        }

        // Falls back to the first entry of the icon table for an empty or unknown id.
        var db = DataStorage.PlayerIcons.First().Value;

        return db;
    }

    public void UnlockIcon(string iconId)
    {
        // Skips icons already owned, so the list holds no duplicates.
        if (Icons.FindIndex(g => g.IdAvatar == iconId) == -1)
        {
            Icons.Add(new UserIcon {IdAvatar = iconId});
        }
    }

    public bool IsLastLevel
    {
        // The last level is any level with no next entry in the level table.
        get { return !DataStorage.Constants.PlayerLevels.ContainsKey(Level + 1); }
    }

    /// <summary>
    /// Gives the experience between this level's threshold and the next. For example, NeedExp 100
    /// and 250 give 150. At the last level it is 0.
    /// </summary>
    public int GetExpCap()
    {
        DbPlayerLevel curLevel = DataStorage.Constants.PlayerLevels[Level];
        DbPlayerLevel nextLevel = IsLastLevel ? curLevel : DataStorage.Constants.PlayerLevels[Level + 1];
        return nextLevel.NeedExp - curLevel.NeedExp;
    }

    public int GetExpCap(int level)
    {
        DbPlayerLevel curLevel = DataStorage.Constants.PlayerLevels[level];
        DbPlayerLevel nextLevel = DataStorage.Constants.PlayerLevels.ContainsKey(level + 1)
            ? DataStorage.Constants.PlayerLevels[level + 1]
            : curLevel;
        return nextLevel.NeedExp - curLevel.NeedExp;
    }

    /// <summary>
    /// Gives experience earned past the current threshold. For example, 180 xp against a threshold
    /// of 100 gives 80. It is always 0 at the last level.
    /// </summary>
    public int GetCurExpProgress()
    {
        if (IsLastLevel) return 0;

        var curLevel = DataStorage.Constants.PlayerLevels[Level];
        var curExp = GetRes("xp");
        return curExp.Val - curLevel.NeedExp;
    }
    
    public void AddLevel()
    {
        if (!IsLastLevel)
        {
            Level++;
        }
    }

    /// <summary>
    /// Gives the fraction of the way to the next level. With the numbers above it is 80/150, about
    /// 0.53. At the last level it is 1.
    /// </summary>
    public float GetCurExpNormalized()
    {
        if (IsLastLevel) return 1;

        var curLevel = DataStorage.Constants.PlayerLevels[Level];
        var nextLevel = DataStorage.Constants.PlayerLevels.ContainsKey(Level + 1)
            ? DataStorage.Constants.PlayerLevels[Level + 1]
            : curLevel;
        var curExp = GetRes("xp");
        return (float) (curExp.Val - curLevel.NeedExp)/(nextLevel.NeedExp - curLevel.NeedExp);
    }

    /// <summary>
    /// Makes sure every activated achievement has a player entry, and sets level-type progress to
    /// the current Level.
    /// </summary>
    private void CheckAchievs()
    {
        foreach (KeyValuePair<string, DbAchiev> achiev in DataStorage.Achievs)
        {
            if (achiev.Value.Activated == false) continue;

            var findAchiev = Achievs.FirstOrDefault(x => x.Model == achiev.Value);
            if (findAchiev == null)
            {
                findAchiev = new UserAchiev();
                findAchiev.Model = achiev.Value;
                Achievs.Add(findAchiev);
            }

            if (findAchiev.Model.Type == AchievType.Level)
            {
                findAchiev.Progress = Level;
            }

            findAchiev.UpdateNormProgress();
        }
    }

    /// <summary>
    /// Advances each activated achievement of the given type whose targets are empty or contain
    /// target. Level types take Level; all others add 1.
    /// </summary>
    public void IncAchiev(AchievType type, DbResParam target)
    {
        for (var i = 0; i < Achievs.Count; i++)
        {
            var userAchiev = Achievs[i];
            if (userAchiev.Model.Activated && userAchiev.Model.Type == type)
            {
                if (userAchiev.Model.Targets.Count == 0 || userAchiev.Model.Targets.Contains(target))
                {
                    // Completion is recorded before the update, so a task is queued only on the
                    // transition to complete, not again afterwards.
                    var itc = userAchiev.IsComplete();

                    if (userAchiev.Model.Type == AchievType.Level)
                    {
                        userAchiev.Progress = Level;
                    }
                    else
                    {
                        userAchiev.Progress++;
                    }

                    userAchiev.UpdateNormProgress();
                    
                    if (!itc && userAchiev.IsComplete())
                    {
                        TaskAchievement task = new TaskAchievement
                        {
                            AchievementTag = userAchiev.Model.Id
                        };

                        ManagerTaskQueue.Instance.Add(task);
                    }
                }
            }
        }
    }

    public void ClearSessionAchievs()
    {
        for (var i = 0; i < Achievs.Count; i++)
        {
            var userAchiev = Achievs[i];
            // Only these two types are cropped; their progress is tied to a session.
            if (userAchiev.Model.Type == AchievType.NonStopHarvest || userAchiev.Model.Type == AchievType.LongGame)
            {
                userAchiev.CropProgress();
            }
        }
    }
    
    public WorkUserOrders GetOrders()
    {
        return _workUserOrders;
    }
    
    public UserOrder GenerateOrder1(UserOrder userOrder, int rndTry = 0, int customerIdx = -1)
    {
        return _workUserOrders.GenerateOrder(userOrder, rndTry, customerIdx);
    }

    public void RefreshOrders1()
    {
        _workUserOrders.RefreshOrders();
    }

    public void BuyVip(int vipTime, int priceForLog)
    {
        AddVip(vipTime, priceForLog);
    }

    public long GetVipTimer()
    {
        // Lapses VIP lazily. UpdateTimers runs while VIP is already inactive, so timers are
        // lengthened back before the timer becomes -1. Swapping the two lines would make
        // AddVipToTime return times unchanged.
        if (_vipTimer != -1 && _vipTimer < Helper.TimeStamp)
        {
            UpdateTimers();
            _vipTimer = -1;
        }

        return _vipTimer;
    }

    /// <summary>
    /// Sends the purchase and remaining time to analytics. An expired or -1 timer starts VIP from
    /// now and shortens running timers. An active timer is simply extended. For example, at now
    /// 1000 with end 1500 and time 600, the end becomes 2100 and timers are untouched.
    /// </summary>
    public void AddVip(long time, int priceForLog)
    {
        long restTime = _vipTimer > Helper.TimeStamp ? _vipTimer - Helper.TimeStamp : 0;

        theGame.TimeSendAnalytic.Send(AnaliticsCategory.farm, AnaliticModelUserBuyVip.Get(time, restTime, priceForLog));

        if (_vipTimer < Helper.TimeStamp)
        {
            _vipTimer = Helper.TimeStamp + time;
            UpdateTimers();
        }
        else
        {
             _vipTimer += time;
        }
    }

    public bool IsActiveVip()
    {
        return _vipTimer > Helper.TimeStamp;
    }

    /// <summary>
    /// Shortens or lengthens a duration by the VIP percent. Example: 1000 at 30% gives 700 when
    /// incriment is true, and 1300 when it is false. Only an active VIP shortens; -1 means no VIP
    /// and leaves time unchanged.
    /// </summary>
    public long AddVipToTime(long time, bool incriment = true)
    {
        if (_vipTimer == -1 || incriment && !IsActiveVip()) return time;
        
        // The percentage amount is truncated before it is applied. For example, 999 at 30% takes
        // off 299 and gives 700.
        time += (long)(time * (_vipPercent / 100f)) * (incriment ? -1 : 1);

        return time;
    }

    /// <summary>
    /// Rescales craft and order timers by the VIP percent. It shortens them while VIP is active and
    /// lengthens them otherwise.
    /// </summary>
    private void UpdateTimers()
    {
        foreach (var userCraft in Crafts)
        {
            // 1000 is used when the model has no craft, cultivation or animal-origin data.
            var execTime = 1000;
            if (userCraft.Model.Craft != null)
            {
                execTime = userCraft.Model.Craft.Time;
            }
            else if (userCraft.Model.Cultivation != null)
            {
                execTime = userCraft.Model.Cultivation.Time;
            }
            else if (userCraft.Model.AnimalOrigin != null)
            {
                execTime = userCraft.Model.AnimalOrigin.Time;
            }

            // Only the last execTime of a craft timer is rescaled. For example, a Timer of 5000
            // with execTime 1000 gives 4000 + 700 = 4700 under active VIP, while 600 becomes 420.
            var leftTime = userCraft.Timer > execTime ? userCraft.Timer - execTime : 0;
            var rightTime = userCraft.Timer - leftTime;
            var timer = rightTime > execTime ? execTime : rightTime;
            userCraft.Timer = leftTime + AddVipToTime(timer, IsActiveVip());
        }

        foreach (var order in _workUserOrders.Orders)
        {
            order.Timer = AddVipToTime(order.Timer, IsActiveVip());
        }
    }

    /// <summary>
    /// Pads the list to exactly four chests when it is short, then empties every chest and sets the
    /// rating to 1200.
    /// </summary>
    public void InitCombatParam()
    {
        if (CombatChests.Count < 4)
        {
            do
            {
                CombatChests.Add(new UserCombatChest());
            } while (CombatChests.Count < 4);
        }

        foreach (var userCombatChest in CombatChests)
        {
            userCombatChest.ChestId = string.Empty;
            userCombatChest.ChestPosition = -1;
            userCombatChest.Timer = -1;
        }
        
        CombatRating = 1200;
    }

    public void AddNewCombatChest(theGame.jmContainer jmContainer)
    {
        // Fills the first free slot with a new chest at that index. When no slot is free, it
        // returns without saving.
        var emptyChestIdx = CombatChests.FindIndex(g => g.ChestPosition == -1);
        if (emptyChestIdx == -1)
        {
            return;
        }

        CombatChests[emptyChestIdx] = new UserCombatChest(jmContainer, emptyChestIdx);

        SaveGame();
    }

    public UserCombatChest GetUserCombatChest(int index)
    {
        // Returns null for an out-of-range index instead of throwing.
        return index >= 0 && index < CombatChests.Count ? CombatChests[index] : null;
    }

    public bool IsAnyFreeChest()
    {
        return CombatChests.Find(g => g.ChestPosition == -1) != null;
    }

    public void OpenCombatChest(int index)
    {
        if (index >= CombatChests.Count) return;
        
        // Only marks the slot free; the id and timer are left as they were.
        CombatChests[index].ChestPosition = -1;
    }

    public void SetTimerToCombatChest(int index, long time)
    {
        // Saves right after setting the timer, so the chest timer persists at once.
        CombatChests[index].Timer = time;
        SaveGame();
    }
}
