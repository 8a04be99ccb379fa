using System;
using System.Collections.Generic;

namespace theGame
{
    /// <summary>
    /// The PvP chest tiers (db/pvp), read with JsonUtility: which chest a win gives from which
    /// combat rating on. The tiers are listed by rising needRating.
    /// </summary>
    [Serializable]
    public class jmChests
    {
        public List<jmChest> chests = new List<jmChest>();

        /// <summary>
        /// The chest of the highest tier the rating reaches (the first tier below them all).
        /// </summary>
        public jmContainer GetChest(int rating)
        {
            jmChest tier = chests[0];
            for (int i = 1; i < chests.Count; i++)
            {
                if (chests[i].needRating <= rating)
                {
                    tier = chests[i];
                }
            }
            return DataStorage.Containers.containers.Find(x => x.id == tier.chest);
        }
    }

    /// <summary>
    /// A tier: the id of its chest (a jmContainer id) and the rating it starts at.
    /// </summary>
    [Serializable]
    public class jmChest
    {
        public string chest;
        public int needRating;
    }
}
