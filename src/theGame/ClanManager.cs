/*
 * Generates a local set of clans filled with random data. Init builds ten clans of ten members
 * each and makes the first one the player's clan. GetMyClan and GetAllClans return the stored
 * objects themselves, so a change made by one caller is seen by every later caller.
 */
using System;
using System.Collections.Generic;
using CmdNet;
using UnityEngine;

namespace theGame
{
    public class ClanManager : TheGameComponent
    {
        private List<ClanModel> _clanModels = new List<ClanModel>();
        private ClanModel _myClanModel = new ClanModel();
        // Use this for initialization
        private void Start()
        {
        }

        // Update is called once per frame
        private void Update()
        {
        }

        /// <summary>
        /// Path.GetRandomFileName returns an 8.3 name such as "ab12cd34.xyz". Dropping the last
        /// four characters removes the dot and extension, which leaves eight characters.
        /// </summary>
        private string CreateName()
        {
            var name = System.IO.Path.GetRandomFileName();
            return name.Substring(0, name.Length - 4);
        }

        private ClanUserModel CreateClanUser()
        {
            var cl = new ClanUserModel();
            cl.name = CreateName();
            // Unity's integer Range excludes the upper bound, so ratings fall between 1 and 9999.
            cl.rating = UnityEngine.Random.Range(1, 10000);
            cl.role = 2;
            cl.icon = String.Empty;
            return cl;
        }

        /// <summary>
        /// numberUser must be at least two, because role 0 is set on index 0 and role 1 on index 1.
        /// Every other member keeps role 2.
        /// </summary>
        private ClanModel CreateClan(int numberUser)
        {
            var cls = new List<ClanUserModel>();
            for (var i = 0; i < numberUser; i++)
            {
                cls.Add(CreateClanUser());
            }

            var model = new ClanModel();
            model.clanName = CreateName();
            model.clanUsers = cls;
            model.clanFlagModel = ClanFlagModel.Get();
            model.clanUsers[0].role = 0;
            model.clanUsers[1].role = 1;
            return model;
        }

        private void CreateClans(int numberClans, int numberClanUsers)
        {
            for (var i = 0; i < numberClans; i++)
            {
                _clanModels.Add(CreateClan(numberClanUsers));
            }
        }

        public ClanModel GetMyClan()
        {
            return _myClanModel;
        }

        public List<ClanModel> GetAllClans()
        {
            return _clanModels;
        }

        public override void Init()
        {
            base.Init();
            // Each call appends ten more clans rather than replacing the list, and the player's
            // clan stays the list's first entry.
            CreateClans(10, 10);
            _myClanModel = _clanModels[0];
        }
    }
}
