using System;
using UnityEngine;

namespace CmdNet
{
    /// <summary>
    /// Analytics event sent when the user buys resources with in-game currency.
    /// </summary>
    [Serializable]
    public class AnaliticModelUserBuyRes
    {
        public string eventType = "buy_res";
        public long date;
        public int playerId;
        public int level;
        /// <summary>
        /// What was bought, as "val:id" pairs joined by commas, e.g. "3:wood,2:stone" (or a name such as "Vip").
        /// </summary>
        public string resources;
        /// <summary>
        /// What was paid, as "val:id", e.g. "20:diamond".
        /// </summary>
        public string price;

        /// <summary>
        /// The event as JSON text, for TimeSendAnalytic.Send.
        /// </summary>
        public static string Get(string resources, string price)
        {
            var model = new AnaliticModelUserBuyRes
            {
                date = Helper.TimeStamp,
                playerId = DataStorage.User.UserId,
                level = DataStorage.User.Level,
                resources = resources,
                price = price
            };
            return JsonUtility.ToJson(model);
        }
    }
}
