using System;
using UnityEngine;

namespace CmdNet
{
    /// <summary>
    /// Analytics event sent when the user buys hearts (or extra moves) in a match-3 level.
    /// </summary>
    [Serializable]
    public class AnaliticModelBuyHearts
    {
        public string eventType = "buy_hearts";
        public long date;
        public int playerId;
        /// <summary>
        /// The match-3 level id being played.
        /// </summary>
        public string m3Level;
        public int count;
        public string type;
        /// <summary>
        /// The amount of the price paid.
        /// </summary>
        public int price;

        /// <summary>
        /// The event as JSON text, for TimeSendAnalytic.Send.
        /// </summary>
        public static string Get(string m3Level, int count, string type, int price)
        {
            var model = new AnaliticModelBuyHearts
            {
                date = Helper.TimeStamp,
                playerId = DataStorage.User.UserId,
                m3Level = m3Level,
                count = count,
                type = type,
                price = price
            };
            return JsonUtility.ToJson(model);
        }
    }
}
