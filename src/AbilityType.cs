/// <summary>
/// A keeper ability's kind, read by name from db/keepers ("abilityType"); its name + "_desc" is
/// the ability's description key.
/// </summary>
public enum AbilityType
{
    None
}
