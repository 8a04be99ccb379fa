using System;
using UnityEngine;

namespace CmdNet
{
    /// <summary>
    /// Analytics event sent when the user was offered resources for diamonds, whether or not the
    /// offer was taken.
    /// </summary>
    [Serializable]
    public class AnaliticModelUserOfferBuyRes
    {
        public string eventType = "offer_buy_res";
        public long date;
        public int playerId;
        public int level;
        /// <summary>
        /// What was offered, as "val:id" pairs joined by commas.
        /// </summary>
        public string resources;
        /// <summary>
        /// The asked price, as "val:id".
        /// </summary>
        public string price;
        /// <summary>
        /// Whether the user had enough to pay the price.
        /// </summary>
        public bool canBuy;
        /// <summary>
        /// Whether the user pressed the buy button.
        /// </summary>
        public bool clickBuy;

        /// <summary>
        /// The event as JSON text, for TimeSendAnalytic.Send.
        /// </summary>
        public static string Get(string resources, string price, bool canBuy, bool clickBuy)
        {
            var model = new AnaliticModelUserOfferBuyRes
            {
                date = Helper.TimeStamp,
                playerId = DataStorage.User.UserId,
                level = DataStorage.User.Level,
                resources = resources,
                price = price,
                canBuy = canBuy,
                clickBuy = clickBuy
            };
            return JsonUtility.ToJson(model);
        }
    }
}
