using System.IO;
using ProtoBuf;

namespace CmdNet
{
    /// <summary>
    /// protobuf-net reading and writing of the TCP message bodies.
    /// </summary>
    public static class ProtoHelper
    {
        /// <summary>
        /// The model's bytes; none for null.
        /// </summary>
        public static byte[] ProtoSerialize(object model)
        {
            if (model == null)
            {
                return new byte[0];
            }

            using (MemoryStream stream = new MemoryStream())
            {
                Serializer.NonGeneric.Serialize(stream, model);
                return stream.ToArray();
            }
        }

        public static T ProtoDeserialize<T>(byte[] data)
        {
            using (MemoryStream stream = new MemoryStream(data ?? new byte[0]))
            {
                return Serializer.Deserialize<T>(stream);
            }
        }
    }
}
