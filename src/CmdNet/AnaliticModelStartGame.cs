using System;
using UnityEngine;

namespace CmdNet
{
    /// <summary>
    /// Analytics event sent once the game data is loaded and the game starts.
    /// </summary>
    [Serializable]
    public class AnaliticModelStartGame
    {
        public string eventType = "start_game";
        public long date;
        public int playerId;
        public int level;
        public string platform;

        /// <summary>
        /// The event as JSON text, for TimeSendAnalytic.Send.
        /// </summary>
        public static string Get()
        {
            var model = new AnaliticModelStartGame
            {
                date = Helper.TimeStamp,
                playerId = DataStorage.User.UserId,
                level = DataStorage.User.Level,
                platform = Application.platform.ToString()
            };
            return JsonUtility.ToJson(model);
        }
    }
}
