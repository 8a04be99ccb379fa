using System.Collections.Generic;

/// <summary>
/// What the player must have to unlock something: a level and, for land chunks, resources that
/// are checked but not spent.
/// </summary>
public class DbRequirement
{
    public int Level;
    public List<DbPrice> Resources = new List<DbPrice>();
}
