using System;
using System.Collections.Generic;
using utils;

/// <summary>
/// Hearts for match-3 levels: the cap, the start count, the seconds one heart takes to come back
/// and the price of a full refill.
/// </summary>
public class DbHearts
{
    public int MaxCount;
    public int DefaultCount;
    public int RecoveryTime;
    public DbRes Price;
}

/// <summary>
/// What a new game starts with.
/// </summary>
public class DbPlayerStart
{
    public int Level = 1;
    public List<DbRes> Res = new List<DbRes>();
}

/// <summary>
/// A player level: the total experience that reaches it and the reward given on reaching it.
/// </summary>
public class DbPlayerLevel
{
    public int NeedExp;
    public DbReward Reward = new DbReward();
}

/// <summary>
/// A price curve given as points [{"value":60,"cost":1},{"value":3600,"cost":20}]: between two
/// points the cost is interpolated, from 0 up to the first point too, and past the last point it
/// grows at the last point's rate. The result is rounded up, so any positive value costs at least
/// one unit when the curve is not zero.
/// </summary>
public class DbCostCurve
{
    private readonly List<int> _values = new List<int>();
    private readonly List<float> _costs = new List<float>();

    public void Load(JSONArray points)
    {
        for (int i = 0; i < points.Count; i++)
        {
            _values.Add(points[i].GetInt("value", 0));
            _costs.Add(points[i].GetFloat("cost", 0f));
        }
    }

    public int GetVal(int value)
    {
        if (value <= 0 || _values.Count == 0) return 0;

        int prevValue = 0;
        float prevCost = 0f;
        for (int i = 0; i < _values.Count; i++)
        {
            if (value <= _values[i])
            {
                float k = _values[i] > prevValue ? (float)(value - prevValue) / (_values[i] - prevValue) : 1f;
                return (int)Math.Ceiling(prevCost + (_costs[i] - prevCost) * k);
            }
            prevValue = _values[i];
            prevCost = _costs[i];
        }

        return prevValue > 0 ? (int)Math.Ceiling(prevCost * value / prevValue) : (int)Math.Ceiling(prevCost);
    }
}

/// <summary>
/// The game's constants (db/constants): hearts, the start of a new game, the player levels,
/// the price curves (gold bought for diamonds, the gold a diamond price is worth, speeding up a
/// timer, speeding up a PvP chest), the rename price, the extra moves sold at the end of a
/// match-3 level and the wait before a refused order is replaced.
/// </summary>
public class DbConstants
{
    public DbHearts Hearts = new DbHearts();
    public DbPlayerStart PlayerStart = new DbPlayerStart();
    public Dictionary<int, DbPlayerLevel> PlayerLevels = new Dictionary<int, DbPlayerLevel>();

    /// <summary>
    /// Diamonds for an amount of gold.
    /// </summary>
    public DbCostCurve GoldCost = new DbCostCurve();

    /// <summary>
    /// Gold for an amount of diamonds.
    /// </summary>
    public DbCostCurve DiamondCost = new DbCostCurve();

    /// <summary>
    /// Diamonds for the seconds left on a farm timer.
    /// </summary>
    public DbCostCurve TimerCost = new DbCostCurve();

    /// <summary>
    /// Diamonds for the seconds left on a PvP chest.
    /// </summary>
    public DbCostCurve ChestTimerCost = new DbCostCurve();

    public DbPrice RenameCost = new DbPrice("0:diamond");
    public int Match3MovesCount;
    public DbRes Match3MovesPrice;

    /// <summary>
    /// Seconds before a refused order is replaced.
    /// </summary>
    public int OrdersCooldown;

    /// <summary>
    /// Resources must be loaded first: prices and rewards name them.
    /// </summary>
    public void Load(JSONNode json)
    {
        JSONNode hearts = json.GetNode("hearts");
        Hearts.MaxCount = hearts.GetInt("maxCount", 0);
        Hearts.DefaultCount = hearts.GetInt("defaultCount", Hearts.MaxCount);
        Hearts.RecoveryTime = hearts.GetInt("recoveryTime", 0);
        Hearts.Price = LoadRes(hearts.GetNode("price"));

        JSONNode start = json.GetNode("playerStart");
        PlayerStart.Level = start.GetInt("level", 1);
        DbRes.AddInList(start.GetArray("resources"), PlayerStart.Res);

        JSONArray levels = json.GetArray("playerLevels");
        for (int i = 0; i < levels.Count; i++)
        {
            DbPlayerLevel level = new DbPlayerLevel {NeedExp = levels[i].GetInt("needExp", 0)};
            DbRes.AddInList(levels[i].GetArray("reward"), level.Reward.Res);
            PlayerLevels[levels[i].GetInt("level", i + 1)] = level;
        }

        GoldCost.Load(json.GetArray("goldCost"));
        DiamondCost.Load(json.GetArray("diamondCost"));
        TimerCost.Load(json.GetArray("timerCost"));
        ChestTimerCost.Load(json.GetArray("chestTimerCost"));

        RenameCost = new DbPrice(json.GetKey("renameCost", "0:diamond"));

        JSONNode moves = json.GetNode("match3Moves");
        Match3MovesCount = moves.GetInt("count", 0);
        Match3MovesPrice = LoadRes(moves.GetNode("price"));

        OrdersCooldown = json.GetInt("ordersCooldown", 0);
    }

    /// <summary>
    /// A {"type","value"} node as a resource.
    /// </summary>
    private static DbRes LoadRes(JSONNode node)
    {
        return DbRes.Create(node.GetKey("type", string.Empty), node.GetInt("value", 0));
    }
}
