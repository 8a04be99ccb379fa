using System;
using UnityEngine;

namespace CmdNet
{
    /// <summary>
    /// Analytics event sent when the user reaches a new level.
    /// </summary>
    [Serializable]
    public class AnaliticModelLevelUp
    {
        public string eventType = "level_up";
        public long date;
        public int playerId;
        /// <summary>
        /// The level reached.
        /// </summary>
        public int level;

        /// <summary>
        /// The event as JSON text, for TimeSendAnalytic.Send.
        /// </summary>
        public static string Get(int level)
        {
            var model = new AnaliticModelLevelUp
            {
                date = Helper.TimeStamp,
                playerId = DataStorage.User.UserId,
                level = level
            };
            return JsonUtility.ToJson(model);
        }
    }
}
