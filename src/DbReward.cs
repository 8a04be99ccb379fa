using System.Collections.Generic;

/// <summary>
/// A list of resources given (or, for a donat, paid) together.
/// </summary>
public class DbReward
{
    public List<DbRes> Res = new List<DbRes>();

    /// <summary>
    /// The amount of one resource in the reward, 0 when it has none.
    /// </summary>
    public int GetValFor(string id)
    {
        int val = 0;
        for (int i = 0; i < Res.Count; i++)
        {
            if (Res[i].Id == id)
            {
                val += Res[i].Val;
            }
        }
        return val;
    }
}
