/// <summary>
/// The category an analytics event is sent under; its name is written into the event as text.
/// </summary>
public enum AnaliticsCategory
{
    farm,
    match3,
    system
}
