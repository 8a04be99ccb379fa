namespace theGame
{
    /// <summary>
    /// The kind of piece a chunk outline draws at one corner point.
    /// </summary>
    public enum EBorder
    {
        LeftDownCorner,
        LeftUpCorner,
        RightDownCorner,
        RightUpCorner,
        UpDownLine,
        LeftRightLine
    }
}
