using System;
using UnityEngine;

namespace CmdNet
{
    /// <summary>
    /// Analytics event sent when the bank screen is shown.
    /// </summary>
    [Serializable]
    public class AnaliticModelOpenBank
    {
        public string eventType = "open_bank";
        public long date;
        public int playerId;
        public int level;

        /// <summary>
        /// The event as JSON text, for TimeSendAnalytic.Send.
        /// </summary>
        public static string Get()
        {
            var model = new AnaliticModelOpenBank
            {
                date = Helper.TimeStamp,
                playerId = DataStorage.User.UserId,
                level = DataStorage.User.Level
            };
            return JsonUtility.ToJson(model);
        }
    }
}
