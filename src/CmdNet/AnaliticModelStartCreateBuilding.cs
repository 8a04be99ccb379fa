using System;
using UnityEngine;

namespace CmdNet
{
    /// <summary>
    /// Analytics event sent when a bought building is placed and its construction starts.
    /// </summary>
    [Serializable]
    public class AnaliticModelStartCreateBuilding
    {
        public string eventType = "start_create_building";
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
            var model = new AnaliticModelStartCreateBuilding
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
