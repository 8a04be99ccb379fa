using System;
using UnityEngine;

namespace CmdNet
{
    /// <summary>
    /// Analytics event sent when the bank screen is closed.
    /// </summary>
    [Serializable]
    public class AnaliticModelCloseBank
    {
        public string eventType = "close_bank";
        public long date;
        public int playerId;
        public int level;

        /// <summary>
        /// The event as JSON text, for TimeSendAnalytic.Send.
        /// </summary>
        public static string Get()
        {
            var model = new AnaliticModelCloseBank
            {
                date = Helper.TimeStamp,
                playerId = DataStorage.User.UserId,
                level = DataStorage.User.Level
            };
            return JsonUtility.ToJson(model);
        }
    }
}
