using System.Collections.Generic;
using UnityEngine.Events;

namespace CmdNet
{
    /// <summary>
    /// A request to any server path: a GET when there is no body, else a POST of the body as it is.
    /// </summary>
    public class CmdUniversalData
    {
        /// <param name="path">The path after the server's address, e.g. "/statics".</param>
        /// <param name="postData">The JSON body to post, or null for a GET.</param>
        /// <param name="withToken">Send the access token of the last sign-in (false before signing in).</param>
        /// <param name="mainServer">Ask the main server even after sign-in gave the user's shard.</param>
        public void Run(string path, string postData, UnityAction<string> ok, UnityAction<List<int>> err,
            bool withToken, bool mainServer)
        {
            Net.Send(postData == null ? "GET" : "POST", path, postData, withToken, mainServer, ok, err);
        }
    }
}
