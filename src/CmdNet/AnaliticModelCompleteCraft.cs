using System;
using UnityEngine;

namespace CmdNet
{
    /// <summary>
    /// Analytics event sent when a finished crop or craft product is collected.
    /// </summary>
    [Serializable]
    public class AnaliticModelCompleteCraft
    {
        public string eventType = "complete_craft";
        public long date;
        public int playerId;
        public int level;
        /// <summary>
        /// The model id of the crop or recipe.
        /// </summary>
        public string craftId;

        /// <summary>
        /// The event as JSON text, for TimeSendAnalytic.Send.
        /// </summary>
        public static string Get(string craftId)
        {
            var model = new AnaliticModelCompleteCraft
            {
                date = Helper.TimeStamp,
                playerId = DataStorage.User.UserId,
                level = DataStorage.User.Level,
                craftId = craftId
            };
            return JsonUtility.ToJson(model);
        }
    }
}
