using System;
using UnityEngine;

namespace CmdNet
{
    /// <summary>
    /// Analytics event sent when the user buys a land chunk.
    /// </summary>
    [Serializable]
    public class AnaliticModelBuyChunk
    {
        public string eventType = "buy_chunk";
        public long date;
        public int playerId;
        public int level;
        public string chunkId;
        /// <summary>
        /// The resource paid (the chunk's first price).
        /// </summary>
        public string type;
        public int count;

        /// <summary>
        /// The event as JSON text, for TimeSendAnalytic.Send.
        /// </summary>
        public static string Get(string chunkId, string type, int count)
        {
            var model = new AnaliticModelBuyChunk
            {
                date = Helper.TimeStamp,
                playerId = DataStorage.User.UserId,
                level = DataStorage.User.Level,
                chunkId = chunkId,
                type = type,
                count = count
            };
            return JsonUtility.ToJson(model);
        }
    }
}
