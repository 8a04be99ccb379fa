namespace Combat
{
    /// <summary>
    /// The bot for a level of nuts: matches beside nuts.
    /// </summary>
    public class Match3BotNuts : Match3Bot
    {
        public Match3BotNuts() : base(true, Elements.Nut)
        {
        }
    }
}
