using System;
using System.Collections.Generic;

namespace theGame
{
    /// <summary>
    /// The PvP chests (db/containers), read with JsonUtility, so the field names are the keys.
    /// </summary>
    [Serializable]
    public class jmContainers
    {
        public List<jmContainer> containers = new List<jmContainer>();
    }

    /// <summary>
    /// A PvP chest: its name key, the colours of its three sides as hex without '#', the seconds
    /// it takes to open and the weighted rewards, one of which it gives.
    /// </summary>
    [Serializable]
    public class jmContainer
    {
        public string id;
        public string name;
        public string colorLeft;
        public string colorRight;
        public string colorTop;
        public int openingTime;
        public List<jmContainerReward> reward = new List<jmContainerReward>();
    }

    /// <summary>
    /// One possible content of a chest: its weight among the chest's rewards and its resources,
    /// each "min-max:id" or "n:id" (the amount is drawn when the chest opens).
    /// </summary>
    [Serializable]
    public class jmContainerReward
    {
        public float weight;
        public List<string> resources = new List<string>();

        public List<DbResRandom> GetRewards()
        {
            List<DbResRandom> rewards = new List<DbResRandom>();
            for (int i = 0; i < resources.Count; i++)
            {
                rewards.Add(DbResRandom.Create(resources[i]));
            }
            return rewards;
        }
    }
}
