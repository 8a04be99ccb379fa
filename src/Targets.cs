/// <summary>
/// A match-3 level goal. The value is the level JSON's "targetType" and the index of the goal's
/// icon (M3Storage.Storage.Targets); the match-3 code tests 1..11, 13 and 23 as numbers.
/// </summary>
public enum Targets
{
    CollectRed = 1,
    CollectBlue = 2,
    CollectYellow = 3,
    CollectGreen = 4,
    CollectBrown = 5,
    /// <summary>
    /// Counted in halves: each statue counts 2.
    /// </summary>
    CollectStatue = 6,
    CollectBox = 7,
    DestroyChain = 8,
    DestroyBush = 9,
    CollectPotion = 10,
    DestroyNut = 11,
    DestroyGranite = 12,
    DestroyIce = 13,
    DestroyHoney = 14,
    CollectIncMoves = 15,
    CollectGreenBox = 16,
    CollectYellowBox = 17,
    CollectRedBox = 18,
    CollectBrownBox = 19,
    CollectBlueBox = 20,
    DestroyDirth = 21,
    CollectJem = 22,
    Flower = 23,
    Ginseng = 24
}
