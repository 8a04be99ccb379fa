namespace CmdNet
{
    /// <summary>
    /// A side of a PvP match. The value travels as an int (turns, start models), and Host is 0: the board code takes
    /// turn 0 as the host's and a zero role as "started as host".
    /// </summary>
    public enum UNetRole
    {
        None = -1,
        Host = 0,
        Client = 1,
        /// <summary>The side that builds the board in a match run by the TCP combat server.</summary>
        LocalUser = 2
    }

    /// <summary>
    /// The roles under the names an older part of the code uses.
    /// </summary>
    public static class ENetRole
    {
        public const UNetRole ROLE_Host = UNetRole.Host;
    }
}
