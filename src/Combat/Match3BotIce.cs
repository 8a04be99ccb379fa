namespace Combat
{
    /// <summary>
    /// The bot for a level of ice: matches of iced stones.
    /// </summary>
    public class Match3BotIce : Match3Bot
    {
        public Match3BotIce() : base(false, Elements.Ice1Hp, Elements.Ice2Hp)
        {
        }
    }
}
