using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace CmdNet
{
    /// <summary>
    /// Signs in with this install's device id and the loading mode (0 the device user, 1 and 2 the read-only
    /// high-level and low-level users). The server finds or creates that user; the answer is a UserLoginModel,
    /// whose access token goes with the later requests.
    /// </summary>
    public class CmdLogin
    {
        [Serializable]
        private class LoginRequest
        {
            public string deviceId;
            public int mode;
        }

        public void Run(int mode, UnityAction<string> ok, UnityAction<List<int>> err)
        {
            LoginRequest request = new LoginRequest { deviceId = Net.DeviceId, mode = mode };
            Net.Send("POST", "/login", JsonUtility.ToJson(request), false, true, data =>
            {
                Net.SignedIn(JsonUtility.FromJson<UserLoginModel>(data));
                if (ok != null)
                {
                    ok(data);
                }
            }, err);
        }
    }
}
