namespace CmdNet
{
    /// <summary>
    /// The service a TCP message belongs to; each category has its own command codes. The value goes over the wire.
    /// </summary>
    public enum ECategory
    {
        Matchmaking = 1,
        Combat = 2
    }
}
