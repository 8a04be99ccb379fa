using System.Collections.Generic;
using utils;

/// <summary>
/// A land chunk that can be bought (db/chunks): its price and what the player must have first.
/// Amounts are written "count:type", e.g. {"id":"chunk1","prices":["500:gold"],
/// "requirements":{"level":2,"resources":["5:wood"]}}.
/// </summary>
public class DbChunk
{
    public string Id;
    public List<DbPrice> ChunkPrices = new List<DbPrice>();
    public DbRequirement ChunkRequirements = new DbRequirement();

    public void Load(JSONNode node)
    {
        Id = node.GetKey("id", string.Empty);
        AddPrices(node, "prices", ChunkPrices);

        JSONNode requirements = node.GetNode("requirements");
        if (requirements != null)
        {
            ChunkRequirements.Level = requirements.GetInt("level", 0);
            AddPrices(requirements, "resources", ChunkRequirements.Resources);
        }
    }

    /// <summary>
    /// The price as resources, for NotEnoughWnd.
    /// </summary>
    public List<DbRes> GetDbRes()
    {
        List<DbRes> res = new List<DbRes>();
        for (int i = 0; i < ChunkPrices.Count; i++)
        {
            res.Add(ChunkPrices[i].GetDbRes());
        }
        return res;
    }

    private static void AddPrices(JSONNode node, string key, List<DbPrice> list)
    {
        string[] prices = node.GetStrArray(key, string.Empty, 0);
        for (int i = 0; i < prices.Length; i++)
        {
            if (!string.IsNullOrEmpty(prices[i]))
            {
                list.Add(new DbPrice(prices[i]));
            }
        }
    }
}
