namespace Combat
{
    /// <summary>
    /// The bot for a level that asks for one kind of creature (a colour, or flowers): matches of that kind.
    /// </summary>
    public class Match3BotUsins : Match3Bot
    {
        public Match3BotUsins(Elements usin) : base(false, usin)
        {
        }
    }
}
