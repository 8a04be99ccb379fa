using System;
using ProtoBuf;

namespace CmdNet
{
    /// <summary>
    /// The player as the TCP matchmaking server knows it.
    /// </summary>
    [Serializable]
    [ProtoContract]
    public class pCombatUserModel
    {
        [ProtoMember(1)]
        public string IconId;

        [ProtoMember(2)]
        public Int32 UserId;

        [ProtoMember(3)]
        public string UserName;
    }

    /// <summary>
    /// The matchmaking server's start of a match: this player's role (a UNetRole value), the level and the opponent.
    /// </summary>
    [Serializable]
    [ProtoContract]
    public class pStartCombatModel
    {
        [ProtoMember(1)]
        public Int32 UserRole;

        [ProtoMember(2)]
        public string NameLevel;

        [ProtoMember(3)]
        public pCombatUserModel UserModel;
    }
}
