namespace Combat
{
    /// <summary>
    /// One boost button of a PvP battle: the match-3 boost button under the battle's name.
    /// </summary>
    public class CombatBoostItem : BoostItem
    {
    }
}
