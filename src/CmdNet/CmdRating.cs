using System.Collections.Generic;
using UnityEngine.Events;

namespace CmdNet
{
    /// <summary>The seasons' calendar and prizes (DbSeasons JSON).</summary>
    public class CmdStaticData
    {
        public void Run(UnityAction<string> ok, UnityAction<List<int>> err)
        {
            Net.Send("GET", "/seasons", null, false, true, ok, err);
        }
    }

    /// <summary>The overall rating table (jmRatingTableModel JSON), with the signed-in user's own place.</summary>
    public class CmdGetRating
    {
        public void Run(UnityAction<string> ok, UnityAction<List<int>> err)
        {
            Net.Send("GET", "/rating", null, true, false, ok, err);
        }
    }

    /// <summary>One season's rating table (jmRatingTableModel JSON), with the signed-in user's own place.</summary>
    public class CmdGetSeasonRating
    {
        public void Run(int season, UnityAction<string> ok, UnityAction<List<int>> err)
        {
            Net.Send("GET", "/rating/season?season=" + season, null, true, false, ok, err);
        }
    }
}
