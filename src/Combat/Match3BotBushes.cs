namespace Combat
{
    /// <summary>
    /// The bot for a level of bushes: matches on bushes.
    /// </summary>
    public class Match3BotBushes : Match3Bot
    {
        public Match3BotBushes() : base(false, Elements.Bush1Hp, Elements.Bush2Hp)
        {
        }
    }
}
