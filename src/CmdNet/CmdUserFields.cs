using UnityEngine;

namespace CmdNet
{
    /// <summary>Sends DataStorage.User's level, which the rating tables show.</summary>
    public class CmdSendUserLevel
    {
        public void DoIt()
        {
            NetIntValue body = new NetIntValue { value = DataStorage.User.Level };
            Net.Send("POST", "/user/level", JsonUtility.ToJson(body), true, false, null, null);
        }
    }

    /// <summary>Sends DataStorage.User's name, which the rating tables show.</summary>
    public class CmdSendUserName
    {
        public void DoIt()
        {
            NetStringValue body = new NetStringValue { value = DataStorage.User.UserName };
            Net.Send("POST", "/user/name", JsonUtility.ToJson(body), true, false, null, null);
        }
    }

    /// <summary>Sends DataStorage.User's icon id, which the rating tables show.</summary>
    public class CmdSendUserIcon
    {
        public void DoIt()
        {
            NetStringValue body = new NetStringValue { value = DataStorage.User.IconId };
            Net.Send("POST", "/user/icon", JsonUtility.ToJson(body), true, false, null, null);
        }
    }

    /// <summary>Adds reputation gained (or lost, when negative) to the user's rating and the running season's.</summary>
    public class CmdSendUserReputation
    {
        private readonly int _value;

        public CmdSendUserReputation(int value)
        {
            _value = value;
        }

        public void DoIt()
        {
            NetIntValue body = new NetIntValue { value = _value };
            Net.Send("POST", "/user/reputation", JsonUtility.ToJson(body), true, false, null, null);
        }
    }

    /// <summary>Sends the promo code that a season's winner typed in; the server keeps it with the last finished season.</summary>
    public class CmdSendUserRatingKey
    {
        private readonly string _key;

        public CmdSendUserRatingKey(string key)
        {
            _key = key;
        }

        public void DoIt()
        {
            NetStringValue body = new NetStringValue { value = _key };
            Net.Send("POST", "/user/ratingkey", JsonUtility.ToJson(body), true, false, null, null);
        }
    }
}
