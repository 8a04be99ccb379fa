using System;
using UnityEngine;

namespace CmdNet
{
    /// <summary>
    /// Analytics event sent when a PvP battle ends.
    /// </summary>
    [Serializable]
    public class AnaliticModelPvpBattle
    {
        public string eventType = "pvp_battle";
        public long date;
        public int playerId;
        public int level;
        public string lvl;
        /// <summary>
        /// The two sides' user ids as the battle screen gives them (0 for a bot).
        /// </summary>
        public int idC;
        public int idH;
        /// <summary>
        /// The local player's result: Win, Lose or Draw.
        /// </summary>
        public string result;

        /// <summary>
        /// The event as JSON text, for TimeSendAnalytic.Send.
        /// </summary>
        public static string Get(string lvl, int idC, int idH, string result)
        {
            var model = new AnaliticModelPvpBattle
            {
                date = Helper.TimeStamp,
                playerId = DataStorage.User.UserId,
                level = DataStorage.User.Level,
                lvl = lvl,
                idC = idC,
                idH = idH,
                result = result
            };
            return JsonUtility.ToJson(model);
        }
    }
}
