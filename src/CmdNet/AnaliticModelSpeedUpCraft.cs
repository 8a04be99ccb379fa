using System;
using UnityEngine;

namespace CmdNet
{
    /// <summary>
    /// Analytics event sent when a timer is sped up for diamonds.
    /// </summary>
    [Serializable]
    public class AnaliticModelSpeedUpCraft
    {
        public string eventType = "speed_up_craft";
        public long date;
        public int playerId;
        public int level;
        /// <summary>
        /// The time value the caller reports for the timer.
        /// </summary>
        public long time;
        /// <summary>
        /// Diamonds paid.
        /// </summary>
        public int price;
        /// <summary>
        /// The model id of the object whose timer was sped up.
        /// </summary>
        public string model;

        /// <summary>
        /// The event as JSON text, for TimeSendAnalytic.Send.
        /// </summary>
        public static string Get(long time, int price, string model)
        {
            var analitic = new AnaliticModelSpeedUpCraft
            {
                date = Helper.TimeStamp,
                playerId = DataStorage.User.UserId,
                level = DataStorage.User.Level,
                time = time,
                price = price,
                model = model
            };
            return JsonUtility.ToJson(analitic);
        }
    }
}
