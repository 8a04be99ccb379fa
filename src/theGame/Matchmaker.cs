using System;
using System.Collections.Generic;
using CmdNet;
using UnityEngine;
using UnityEngine.Events;

namespace theGame
{
    /// <summary>
    /// The directory of open PvP matches, kept by the game server: a host lists its match under a name, a player
    /// looking for that name joins it (and so takes it off the list). A listing lives while its host keeps it fresh
    /// (DoUpdate, every <see cref="RefreshTime"/> seconds) and goes with Disconnect.
    /// </summary>
    public class Matchmaker
    {
        public const float RefreshTime = 5f;

        private static readonly Matchmaker _instance = new Matchmaker();

        private int _ownId;
        private bool _listing;
        private float _refreshed;

        public static Matchmaker Instance
        {
            get { return _instance; }
        }

        /// <summary>An open match: its name and where its host listens.</summary>
        [Serializable]
        public class Listing
        {
            public int id;
            public string name;
            public string address;
            public int port;
        }

        [Serializable]
        private class ListingList
        {
            public List<Listing> matches = new List<Listing>();
        }

        /// <summary>
        /// Joins the freshest open match listed under the name; done gets it, or null when none is open (or the server
        /// does not answer).
        /// </summary>
        public void Join(string name, UnityAction<Listing> done)
        {
            Net.Send("GET", "/matches?name=" + Uri.EscapeDataString(name), null, true, true, text =>
            {
                List<Listing> open = JsonUtility.FromJson<ListingList>(text).matches;
                if (open.Count == 0)
                {
                    done(null);
                    return;
                }

                Net.Send("POST", "/matches/join", JsonUtility.ToJson(new NetIntValue { value = open[0].id }), true, true,
                    joined => done(JsonUtility.FromJson<Listing>(joined)), err => done(null));
            }, err => done(null));
        }

        /// <summary>
        /// Lists this game's match, in place of one listed before.
        /// </summary>
        public void List(string name, string address, int port)
        {
            Disconnect();
            _listing = true;
            _refreshed = Time.realtimeSinceStartup;
            Listing listing = new Listing { name = name, address = address, port = port };
            Net.Send("POST", "/matches", JsonUtility.ToJson(listing), true, true, text =>
            {
                int id = JsonUtility.FromJson<Listing>(text).id;
                if (_listing)
                {
                    _ownId = id;
                }
                else
                {
                    // Taken off before the server answered.
                    Leave(id);
                }
            }, null);
        }

        /// <summary>
        /// Keeps this game's listing fresh while its match waits for players.
        /// </summary>
        public void DoUpdate()
        {
            if (_ownId != 0 && Time.realtimeSinceStartup - _refreshed >= RefreshTime)
            {
                _refreshed = Time.realtimeSinceStartup;
                Net.Send("POST", "/matches/update", JsonUtility.ToJson(new NetIntValue { value = _ownId }), true, true, null, null);
            }
        }

        /// <summary>
        /// Takes this game's listing out of the directory.
        /// </summary>
        public void Disconnect()
        {
            _listing = false;
            if (_ownId != 0)
            {
                Leave(_ownId);
                _ownId = 0;
            }
        }

        private static void Leave(int id)
        {
            Net.Send("POST", "/matches/leave", JsonUtility.ToJson(new NetIntValue { value = id }), true, true, null, null);
        }
    }
}
