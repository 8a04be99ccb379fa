/// <summary>
/// A side of a match-3 cell. The value is the index into the cell's eight neighbours, which run
/// 0 E, 1 SE, 2 S, 3 SW, 4 W, 5 NW, 6 N, 7 NE, so (d + 4) % 8 is the opposite side.
/// </summary>
public enum Dir
{
    E = 0,
    S = 2,
    W = 4,
    N = 6
}
