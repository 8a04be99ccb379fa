using System;
using UnityEngine;

namespace CmdNet
{
    /// <summary>
    /// Analytics event sent when the user buys VIP time.
    /// </summary>
    [Serializable]
    public class AnaliticModelUserBuyVip
    {
        public string eventType = "buy_vip";
        public long date;
        public int playerId;
        /// <summary>
        /// Seconds of VIP bought.
        /// </summary>
        public long vipTime;
        /// <summary>
        /// Seconds of VIP the user still had before this purchase.
        /// </summary>
        public long restTime;
        public int price;

        /// <summary>
        /// The event as JSON text, for TimeSendAnalytic.Send.
        /// </summary>
        public static string Get(long vipTime, long restTime, int price)
        {
            var model = new AnaliticModelUserBuyVip
            {
                date = Helper.TimeStamp,
                playerId = DataStorage.User.UserId,
                vipTime = vipTime,
                restTime = restTime,
                price = price
            };
            return JsonUtility.ToJson(model);
        }
    }
}
