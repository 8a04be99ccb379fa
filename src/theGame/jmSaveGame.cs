using System;

namespace theGame
{
    /// <summary>
    /// The local save file's line: the user's game and decoration data with their checksums.
    /// </summary>
    [Serializable]
    public class jmSaveGame
    {
        public string GameData;
        public string DecorationData;
        public string GameDataCheckSum;
        public string DecorationDataCheckSum;
    }
}
