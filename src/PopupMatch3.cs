/// <summary>
/// Names of the level goals that the board builds pieces for.
/// </summary>
public static class PopupMatch3
{
    public enum TargetType
    {
        /// <summary>
        /// Statues to uncover; the goal's count is in halves, two per statue.
        /// </summary>
        TR_STATUE = Targets.CollectStatue,
        /// <summary>
        /// Gems hidden in the dirt.
        /// </summary>
        TR_EXIST_ITEM = Targets.CollectJem
    }
}
