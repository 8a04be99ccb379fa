using System.Collections.Generic;
using UnityEngine.Events;

namespace CmdNet
{
    /// <summary>The signed-in user's saved game (UserModel JSON); an empty answer means none was saved yet.</summary>
    public class CmdGetUserData
    {
        public void Run(UnityAction<string> ok, UnityAction<List<int>> err)
        {
            Net.Send("GET", "/user/data", null, true, false, ok, err);
        }
    }

    /// <summary>The signed-in user's saved decoration (UserDecorationModel JSON); empty when none was saved.</summary>
    public class CmdGetUserDecoration
    {
        public void Run(UnityAction<string> ok, UnityAction<List<int>> err)
        {
            Net.Send("GET", "/user/decoration", null, true, false, ok, err);
        }
    }

    /// <summary>Saves the user's game (UserModel JSON) on the server, replacing the last one.</summary>
    public class CmdSendUserData
    {
        public void Run(UnityAction<string> ok, UnityAction<List<int>> err, string json)
        {
            Net.Send("PUT", "/user/data", json, true, false, ok, err);
        }
    }

    /// <summary>Saves the user's decoration (UserDecorationModel JSON) on the server, replacing the last one.</summary>
    public class CmdSendUserDecoration
    {
        public void Run(UnityAction<string> ok, UnityAction<List<int>> err, string json)
        {
            Net.Send("PUT", "/user/decoration", json, true, false, ok, err);
        }
    }

    /// <summary>Deletes the signed-in user on the server; the next sign-in from this device makes a new one.</summary>
    public class CmdGetUserDelete
    {
        public void Run(UnityAction<string> ok, UnityAction<List<int>> err)
        {
            Net.Send("POST", "/user/delete", "{}", true, false, ok, err);
        }
    }
}
