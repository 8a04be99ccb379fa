/// <summary>
/// An amount of one resource written as "count:type", e.g. "50:diamond" or "3:xp".
/// </summary>
public class DbPrice
{
    public string TypeValue;
    public int CountValue;

    /// <summary>
    /// A count that is not a number reads as 0; text without a colon gives an empty type.
    /// </summary>
    public DbPrice(string value)
    {
        string[] ss = value.Split(':');
        CountValue = Helper.Parse(ss[0].Trim(), 0);
        TypeValue = ss.Length > 1 ? ss[1].Trim() : string.Empty;
    }

    /// <summary>
    /// The amount as a resource of the catalogue (DbRes.Create logs an unknown type).
    /// </summary>
    public DbRes GetDbRes()
    {
        return DbRes.Create(TypeValue, CountValue);
    }
}
