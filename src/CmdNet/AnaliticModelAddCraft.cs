using System;
using UnityEngine;

namespace CmdNet
{
    /// <summary>
    /// Analytics event sent when a crop is planted or a recipe is queued in a craft building.
    /// </summary>
    [Serializable]
    public class AnaliticModelAddCraft
    {
        public string eventType = "add_craft";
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
            var model = new AnaliticModelAddCraft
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
