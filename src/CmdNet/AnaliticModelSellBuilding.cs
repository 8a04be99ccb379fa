using System;
using UnityEngine;

namespace CmdNet
{
    /// <summary>
    /// Analytics event sent when the user sells an object on the map.
    /// </summary>
    [Serializable]
    public class AnaliticModelSellBuilding
    {
        public string eventType = "sell_building";
        public long date;
        public int playerId;
        public int level;
        public string modelId;
        /// <summary>
        /// The id of the object on the map.
        /// </summary>
        public string id;

        /// <summary>
        /// The event as JSON text, for TimeSendAnalytic.Send.
        /// </summary>
        public static string Get(string modelId, string id)
        {
            var model = new AnaliticModelSellBuilding
            {
                date = Helper.TimeStamp,
                playerId = DataStorage.User.UserId,
                level = DataStorage.User.Level,
                modelId = modelId,
                id = id
            };
            return JsonUtility.ToJson(model);
        }
    }
}
