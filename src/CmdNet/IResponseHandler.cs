namespace CmdNet
{
    /// <summary>
    /// Takes the TCP server's messages of one category (see Connection.AddResponseHandler).
    /// </summary>
    public interface IResponseHandler
    {
        /// <summary>
        /// A message arrived: its command code and its protobuf body (empty for none).
        /// </summary>
        void HandleResponse(int command, byte[] data);
    }
}
