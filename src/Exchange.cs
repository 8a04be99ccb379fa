/// <summary>
/// Event types sent through ExchangeManager by their names.
/// </summary>
public enum Exchange
{
    /// <summary>
    /// A resource kept in the storage changed (tag: the resource id, param: the amount).
    /// </summary>
    Storage
}
