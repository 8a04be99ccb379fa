namespace Combat
{
    /// <summary>
    /// The bot for a level of chains: matches of chained stones.
    /// </summary>
    public class Match3BotChain : Match3Bot
    {
        public Match3BotChain() : base(false, Elements.Chain1Hp)
        {
        }
    }
}
