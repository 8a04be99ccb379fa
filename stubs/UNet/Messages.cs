// Stand-in for UNet (UnityEngine.Networking, the high-level API): message types, messages and the handler delegate.
// A message's body travels as the JSON of its public fields (JsonUtility), so a message class needs only fields.
using System;

namespace UnityEngine.Networking
{
    /// <summary>The engine's own message types; a game's types start above <see cref="Highest"/>.</summary>
    public static class MsgType
    {
        public const short ObjectSpawn = 3;
        public const short Connect = 32;
        public const short Disconnect = 33;
        public const short Ready = 35;
        public const short Highest = 47;
    }

    /// <summary>The base of every message; its public fields are its body.</summary>
    public abstract class MessageBase
    {
    }

    /// <summary>A received message: its type, the connection it came over and its body.</summary>
    public class NetworkMessage
    {
        public short msgType;
        public NetworkConnection conn;
        internal string Body;

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            return string.IsNullOrEmpty(Body) ? new TMsg() : JsonUtility.FromJson<TMsg>(Body);
        }
    }

    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    /// <summary>The id the server gives a spawned object, the same on every side.</summary>
    [Serializable]
    public struct NetworkInstanceId : IEquatable<NetworkInstanceId>
    {
        [SerializeField] private uint m_Value;

        public NetworkInstanceId(uint value)
        {
            m_Value = value;
        }

        public uint Value
        {
            get { return m_Value; }
        }

        public bool IsEmpty()
        {
            return m_Value == 0;
        }

        public bool Equals(NetworkInstanceId other)
        {
            return m_Value == other.m_Value;
        }

        public override bool Equals(object obj)
        {
            return obj is NetworkInstanceId other && Equals(other);
        }

        public override int GetHashCode()
        {
            return (int)m_Value;
        }

        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b)
        {
            return a.m_Value == b.m_Value;
        }

        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b)
        {
            return a.m_Value != b.m_Value;
        }

        public override string ToString()
        {
            return m_Value.ToString();
        }
    }

    /// <summary>Tells a client to make its copy of an object the server spawned for it.</summary>
    internal class ObjectSpawnMessage : MessageBase
    {
        public uint netId;
        public string assetId;
    }
}
