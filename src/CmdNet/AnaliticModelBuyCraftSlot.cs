using System;
using UnityEngine;

namespace CmdNet
{
    /// <summary>
    /// Analytics event sent when the user buys an extra queue slot in a craft building.
    /// </summary>
    [Serializable]
    public class AnaliticModelBuyCraftSlot
    {
        public string eventType = "buy_craft_slot";
        public long date;
        public int playerId;
        public int level;
        public string modelId;
        /// <summary>
        /// The id of the building on the map.
        /// </summary>
        public string avatarId;
        public string priceId;
        public int priceVal;

        /// <summary>
        /// The event as JSON text, for TimeSendAnalytic.Send.
        /// </summary>
        public static string Get(string modelId, string avatarId, string priceId, int priceVal)
        {
            var model = new AnaliticModelBuyCraftSlot
            {
                date = Helper.TimeStamp,
                playerId = DataStorage.User.UserId,
                level = DataStorage.User.Level,
                modelId = modelId,
                avatarId = avatarId,
                priceId = priceId,
                priceVal = priceVal
            };
            return JsonUtility.ToJson(model);
        }
    }
}
