namespace theGame
{
    /// <summary>
    /// What a map cell holds: nothing, an obstacle, or a walkable path.
    /// </summary>
    public enum EStateCell
    {
        Void,
        Block,
        Move
    }
}
