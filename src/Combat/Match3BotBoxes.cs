namespace Combat
{
    /// <summary>
    /// The bot for a level of boxes: matches beside boxes.
    /// </summary>
    public class Match3BotBoxes : Match3Bot
    {
        public Match3BotBoxes() : base(true, Elements.Box1Hp, Elements.Box2Hp)
        {
        }
    }
}
