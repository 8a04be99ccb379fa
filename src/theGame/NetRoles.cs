using CmdNet;

namespace theGame
{
    /// <summary>
    /// The roles of a PvP match under the names the search screen uses.
    /// </summary>
    public static class NetRoles
    {
        public const UNetRole Host = UNetRole.Host;
    }
}
