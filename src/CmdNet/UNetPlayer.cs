using UnityEngine.Networking;

namespace CmdNet
{
    /// <summary>
    /// A player of the current match as the host sees it: the link to that player and the relay object made for it.
    /// </summary>
    public class UNetPlayer
    {
        /// <summary>The id the player reported in its "System" message; -1 until then.</summary>
        public int NodeId = -1;

        public NetworkConnection PlayerNetworkConnection;

        public UNetConnection PlayerUNetConnection;
    }
}
