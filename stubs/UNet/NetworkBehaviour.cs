// Stand-in for UNet (UnityEngine.Networking): the networked identity of an object and the scripts that use it.
namespace UnityEngine.Networking
{
    /// <summary>Marks an object the server can spawn on clients; <see cref="assetId"/> names its prefab.</summary>
    public class NetworkIdentity : MonoBehaviour
    {
        public string assetId;

        public NetworkInstanceId netId { get; internal set; }

        public bool isServer { get; internal set; }

        public bool isClient { get; internal set; }

        public bool hasAuthority { get; internal set; }

        /// <summary>On the server: the client that owns the object.</summary>
        public NetworkConnection clientAuthorityOwner { get; internal set; }

        /// <summary>On a client: the link to the server that spawned the object.</summary>
        public NetworkConnection connectionToServer { get; internal set; }
    }

    /// <summary>A script of a networked object; the object's NetworkIdentity says where it lives and who owns it.</summary>
    public class NetworkBehaviour : MonoBehaviour
    {
        private NetworkIdentity Identity
        {
            get { return GetComponent<NetworkIdentity>(); }
        }

        public NetworkInstanceId netId
        {
            get { return Identity != null ? Identity.netId : new NetworkInstanceId(0); }
        }

        public bool isServer
        {
            get { return Identity != null && Identity.isServer; }
        }

        public bool hasAuthority
        {
            get { return Identity != null && Identity.hasAuthority; }
        }

        public NetworkConnection connectionToServer
        {
            get { return Identity != null ? Identity.connectionToServer : null; }
        }
    }
}
