using System;
using UnityEngine;

namespace CmdNet
{
    /// <summary>
    /// Analytics event sent when the user changes (drops) an order on the bulletin board.
    /// </summary>
    [Serializable]
    public class AnaliticModelUserDeleteOrder
    {
        public string eventType = "user_delete_order";
        public long date;
        public int playerId;
        public int level;
        /// <summary>
        /// The order's tasks as "count:id,count:id".
        /// </summary>
        public string req;
        /// <summary>
        /// The order's rewards as "count:id,count:id".
        /// </summary>
        public string rewards;
        /// <summary>
        /// When the order was first shown (timestamp).
        /// </summary>
        public long firstView;

        /// <summary>
        /// The event as JSON text, for TimeSendAnalytic.Send.
        /// </summary>
        public static string Get(string req, string rewards, long firstView)
        {
            var model = new AnaliticModelUserDeleteOrder
            {
                date = Helper.TimeStamp,
                playerId = DataStorage.User.UserId,
                level = DataStorage.User.Level,
                req = req,
                rewards = rewards,
                firstView = firstView
            };
            return JsonUtility.ToJson(model);
        }
    }
}
