using System;
using System.Collections.Generic;

namespace CmdNet
{
    /// <summary>
    /// A clan: its name, its members and its flag.
    /// </summary>
    [Serializable]
    public class ClanModel
    {
        public string clanName;
        public List<ClanUserModel> clanUsers = new List<ClanUserModel>();
        public ClanFlagModel clanFlagModel;
    }
}
