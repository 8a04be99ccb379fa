using System.Collections.Generic;
using UnityEngine;

namespace theGame
{
    /// <summary>
    /// The directory of open PvP matches: a host lists its match under a name, a player looking for that name finds
    /// it and joins. A listing lives while its host keeps it fresh (DoUpdate) and goes with Disconnect; one the host
    /// stopped refreshing is skipped after <see cref="ListingTimeout"/> seconds. The directory is held in this
    /// process.
    /// </summary>
    public class Matchmaker
    {
        public const float ListingTimeout = 30f;

        private static readonly Matchmaker _instance = new Matchmaker();

        private readonly List<Listing> _listings = new List<Listing>();
        private Listing _own;

        public static Matchmaker Instance
        {
            get { return _instance; }
        }

        public class Listing
        {
            public string Name;
            public string Address;
            public int Port;
            public float Seen;
        }

        /// <summary>
        /// The freshest open match listed under the name, or null.
        /// </summary>
        public Listing Find(string name)
        {
            Listing found = null;
            foreach (Listing listing in _listings)
            {
                if (listing.Name == name && Time.realtimeSinceStartup - listing.Seen <= ListingTimeout &&
                    (found == null || listing.Seen > found.Seen))
                {
                    found = listing;
                }
            }
            return found;
        }

        /// <summary>
        /// Lists this game's match, in place of one listed before.
        /// </summary>
        public void List(string name, string address, int port)
        {
            Disconnect();
            _own = new Listing { Name = name, Address = address, Port = port, Seen = Time.realtimeSinceStartup };
            _listings.Add(_own);
        }

        /// <summary>
        /// Keeps this game's listing fresh while its match waits for players.
        /// </summary>
        public void DoUpdate()
        {
            if (_own != null)
            {
                _own.Seen = Time.realtimeSinceStartup;
            }
        }

        /// <summary>
        /// Takes this game's listing out of the directory.
        /// </summary>
        public void Disconnect()
        {
            if (_own != null)
            {
                _listings.Remove(_own);
                _own = null;
            }
        }
    }
}
