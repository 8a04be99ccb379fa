using System;

namespace CmdNet
{
    /// <summary>
    /// A clan member: name, rating, role (0 the leader, 1 the deputy, 2 a member) and player icon id.
    /// </summary>
    [Serializable]
    public class ClanUserModel
    {
        public string name;
        public int rating;
        public int role;
        public string icon;
    }
}
