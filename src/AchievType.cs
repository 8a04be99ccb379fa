/// <summary>
/// What an achievement counts (User.IncAchiev). Read by name from db/achievs ("type").
/// </summary>
public enum AchievType
{
    Level,
    Harvest,
    NonStopHarvest,
    LongGame,
    ClearGarbage,
    OrdersBoardCount,
    Missions
}
