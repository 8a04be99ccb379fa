/*
 * Serializable shape of a rating table: the requesting player's own standing and a list of entries
 * for other gamers; Int32 and int are the same type.
 */
using System;
using System.Collections.Generic;

namespace CmdNet
{
    [Serializable]
    public class jmRatingTableModel
    {
        public jmCurrentGamer currentGamer;
        public List<jmGamerModel> gamers = new List<jmGamerModel>();
    }

    [Serializable]
    public class jmGamerModel
    {
        public Int32 userId;
        public string name;
        public Int32 level;
        public int rating;
        public string icon;
    }

    [Serializable]
    public class jmCurrentGamer
    {
        public int rating;
        public int level;
        public int userPosition;
        public bool shouldNotifyWinner;
    }
}
