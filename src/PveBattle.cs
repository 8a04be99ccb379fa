/// <summary>
/// The two keepers of the current PvE duel: GameContext picks them when the duel starts and the
/// duel's panels (PveNode) show them.
/// </summary>
public static class PveBattle
{
    public static UserKeeper Player;
    public static UserKeeper Enemy;
}
