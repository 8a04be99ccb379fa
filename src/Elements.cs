/// <summary>
/// The content of a match-3 cell layer (l0 top, l1 stone, l2 ground, l4 teleport, l5 spawn
/// marker). The value is what the level JSON stores, the index into the sprite table
/// M3Storage.Storage.Elements, and the editor's brush code, so the numbers are fixed:
/// the five colours are 1..5 (First..Fifth; a colour stone's creature is GetUsin(value - 1)),
/// each colour box's 2Hp value directly follows its 1Hp value, Growing1..3 are 34..36, and the
/// editor and background code use 6/7 (bushes), 10/56 (top layer), 11 (random stone), 19 (statue
/// sprite), 20/42 (spawn points), 22/37 (teleports), 23/25 (ice), 24 (space), 30..33 (water),
/// 41 (honey), 43 (extra moves) and 55 (dirt) as numbers. 26..29 are the stash wall brushes
/// (sprites N, S, E, W) and have no member.
/// </summary>
public enum Elements
{
    None = 0,

    Blue = 1,
    Red = 2,
    /// <summary>
    /// The green (nature) colour.
    /// </summary>
    FirstColor = 3,
    Yellow = 4,
    Brown = 5,
    First = Blue,
    Fifth = Brown,

    Bush1Hp = 6,
    Bush2Hp = 7,
    Empty = 8,
    Box1Hp = 9,
    Chain1Hp = 10,
    StoneRandom = 11,
    Box2Hp = 12,
    Potion = 13,
    Nut = 14,
    SmallBomb = 15,
    BigBomb = 16,
    Granite1Hp = 17,
    Granite2Hp = 18,
    Statue = 19,
    SpawnPoint = 20,
    Island = 21,
    Teleport = 22,
    Ice1Hp = 23,
    Space = 24,
    Ice2Hp = 25,

    WaterE = 30,
    WaterW = 31,
    WaterN = 32,
    WaterS = 33,
    Growing1 = 34,
    Growing2 = 35,
    Growing3 = 36,
    TeleportOut = 37,
    KeyRed = 38,
    KeyYellow = 39,
    LockRed = 40,
    Honey = 41,
    ColorSpawnPoint = 42,
    IncMove = 43,
    LockYellow = 44,

    /// <summary>
    /// The colour boxes run from FirstColorBox up to, not including, LastColorBox.
    /// </summary>
    FirstColorBox = 45,
    GreenBox2Hp = 46,
    BlueBox1Hp = 47,
    BlueBox2Hp = 48,
    BrownBox1Hp = 49,
    BrownBox2Hp = 50,
    RedBox1Hp = 51,
    RedBox2Hp = 52,
    YellowBox1Hp = 53,
    YellowBox2Hp = 54,
    /// <summary>
    /// The end of the colour boxes, and the dirt ground (l2).
    /// </summary>
    LastColorBox = 55,
    Dirth2Hp = 56,
    DirthJem = 57,

    IceMaker = 58,
    FrostDragonLeft = 59,
    FrostDragonRight = 60,
    Ginseng = 61,
    Flower = 62,
    JarHoney = 63
}
