/*
 * Plain serializable data models for a user's saved state, a login reply and a user's map
 * decorations, plus season-view bookkeeping. The static Get methods turn a JSON string into a
 * model with Unity's JsonUtility, which matches public fields to JSON keys by name, so renaming a
 * field changes which key it reads. The nested classes are only containers held in UserModel's
 * lists and fields. UserRatingModel is the one class with behaviour: its methods both answer
 * whether a season window was already seen and record the view, and they read Helper.TimeStamp to
 * decide when a window may show again.
 */
using System.Runtime.Serialization.Formatters.Binary;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CmdNet
{
	[Serializable]
	public class UserDecorationModel
	{
		public long                     TimeStamp;
		public List<DbMapObjAvatarModel> AvatarModels      = new List<DbMapObjAvatarModel>();
		
		/// <summary>
		/// Parses a JSON string with JsonUtility.FromJson; a key with no matching field is ignored.
		/// </summary>
		public static UserDecorationModel Get(string model)
		{
			return JsonUtility.FromJson<UserDecorationModel>(model);
		}
	}
	
	[Serializable]
	public class DbMapObjAvatarModel
	{
		public string  Id;
		public string  Model;
		public int     Slots;
		public int     Level;
		public long    Timer;
		public Vector2 Position = Vector2.zero;
	}
	
	[Serializable]
	public class UserLoginModel
	{
		public int    userId;
		public int    userDataVersion;
		public string accessToken;
		public string accessExpiresAt;
		public string shardUrl;
		public int    latestClientVersion = 1;
		public string staticDataVersion;
		public string userName;
		public string newUser;
	}
	
		
	[Serializable]
	public class UserModel
	{
		public long                     TimeStamp;
		public int                      Level;
		public int                      Version;
		public int                      Uid;
		public int                      UserId;
		public string                   UserName;
		public int                      VipPercent             = 30;
		public bool                     Music                  = true;
		public bool                     Sound                  = true;
		public long                     VipTimer;
		public int                      CombatRating           = -1;
		public string                   IconId;
		public int                      Lang                   = -1;
		public int                      Hearts                 = 5;
		public long                     HeartsTimer;
		public long                     LastSession;
		public string                   PromoCode;
		public List<bool>               UsedOffers             = new List<bool>();
		public List<long>               OffersTimers           = new List<long>();
		public List<bool>               UsedDonats             = new List<bool>();
		public List<long>               DonatsTimers           = new List<long>();
		public int                      UniqueId;
		public int                      Match3Uid              = 1;
		public UserRatingModel          UserPvpStatistic       = new UserRatingModel();
		public UserRatingModel          UserReputationRating   = new UserRatingModel();
		public bool                     IsPVPTutorialEnable    = true;
		public bool                     IsComicsShowed=false;
		public int                      TutorialAB             = 0;
		public UserTutorialModel        UserTutorial           = new UserTutorialModel();
		public List<DbResModel>         Storage                = new List<DbResModel>();
		public List<QuestLineModel>     QuestLines             = new List<QuestLineModel>();
		public List<UserAchievModel>    Achievs                = new List<UserAchievModel>();
		public List<UserChunkModel>     Chunks                 = new List<UserChunkModel>();
		public List<UserCraftModel>     Crafts                 = new List<UserCraftModel>();
		public List<UserOrderModel>     Orders                 = new List<UserOrderModel>();
		public List<DbMapObjAvatarModel> AvatarModels          = new List<DbMapObjAvatarModel>();
		public List<UserIconModel>      Icons                  = new List<UserIconModel>();
		public List<UserAnimalModel>    Animals                = new List<UserAnimalModel>();
		public List<CombatChestModel>   CombatChest            = new List<CombatChestModel>();
		public List<UserKeeperModel>    Keepers                = new List<UserKeeperModel>();
		public string                   TutorPos;
		
		/// <summary>
		/// Parses the full user JSON with JsonUtility.FromJson, so every nested model's fields are
		/// filled by key name as well.
		/// </summary>
		public static UserModel Get(string model)
		{
			return JsonUtility.FromJson<UserModel>(model);
		}
	} 

	[Serializable]
	public class DbResModel
	{
		public string Id;
		public int    Val;
	}
	
	[Serializable]
	public class QuestLineModel
	{
		public string QuestLineId;
		public int    CountCompleteQuest;
	}
	
	[Serializable]
	public class UserAchievModel
	{
		public string     Id;
		public int        Progress;
		public List<bool> Rewardeds = new List<bool>();
	}
	
	[Serializable]
	public class UserChunkModel
	{
		public string IdChunk;
	}
	
	[Serializable]
	public class UserIconModel
	{
		public string IdAvatar;
	}
	
	[Serializable]
	public class UserCraftModel
	{
		public string Id;
		public string Avatar;
		public long   Timer;
	}
	
	[Serializable]
	public class UserKeeperModel
	{
		public string Id;
		public int    Level;
		public int    Expa;
	}

	[Serializable]
	public class UserOrderModel
	{
		public string         CustomerId;
		public long           Timer;
		public bool           InBoat;
		public long           FirstTimeViewOrder = -1;
		public List<DbResModel> DbResModels              = new List<DbResModel>();
	}

	[Serializable]
	public class UserTutorialModel
	{
		public int       Index;
		public List<int> StepToStep = new List<int>();
	}

	[Serializable]
	public class UserAnimalModel
	{
		public string Model;
		public string Avatar;
	}
	
	[Serializable]
	public class UserRatingModel
	{
		public int       CurrentViewSeasonsWindow;
		public long      AgainViewTimer;
		public List<int> ViewNewSeasons = new List<int>();
		public List<int> ViewOldSeasons = new List<int>();

		/// <summary>
		/// Returns false when the season window should be shown and true when it counts as seen,
		/// recording the view as a side effect. For example, with ViewNewSeasons [3, 4] and
		/// AgainViewTimer already passed, a call with 4 returns false and pushes the timer 72000
		/// past Helper.TimeStamp. A call with 3 returns true, because 3 is not the last entry.
		/// </summary>
		public bool IsViewThisNewSeasons(int numberSeasons)
		{
			// A season never seen is stored, starts the repeat timer and is reported unseen.
			if (ViewNewSeasons.Contains(numberSeasons) == false)
			{
				ViewNewSeasons.Add(numberSeasons);
				AgainViewTimer = Helper.TimeStamp + 72000;
				return false;
			}
			else
			{
				// A seen season is shown again only if the timer has run out and it is the most
				// recently added season, so older seasons never reopen here.
				if (AgainViewTimer < Helper.TimeStamp && ViewNewSeasons.IndexOf(numberSeasons) == ViewNewSeasons.Count - 1)
				{
					AgainViewTimer = Helper.TimeStamp + 72000;
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Unlike new seasons, an old season is reported unseen only on its first call and never
		/// again.
		/// </summary>
		public bool IsViewThisOldSeasons(int numberSeasons)
		{
			if (ViewOldSeasons.Contains(numberSeasons) == false)
			{
				ViewOldSeasons.Add(numberSeasons);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Resets both view lists and the window index so every season reads as unseen, but
		/// AgainViewTimer keeps its value.
		/// </summary>
		public void Clear()
		{
			ViewNewSeasons.Clear();
			ViewOldSeasons.Clear();
			CurrentViewSeasonsWindow = 0;
		}
	}
	
	[Serializable]
	public class CombatChestModel
	{
		public string ChestId;
		public long   Timer=-1;
		public int    ChestPosition=-1;
	}
}
