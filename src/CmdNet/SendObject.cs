namespace CmdNet
{
    /// <summary>
    /// A request for the TCP server: its category, its command code and the protobuf model sent as its body (null for
    /// none).
    /// </summary>
    public class SendObject
    {
        public ECategory category;
        public int command;
        public object obj;
    }
}
