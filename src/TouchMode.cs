/// <summary>
/// The phase of a touch or mouse press that FarmContext processes on the map.
/// </summary>
public enum TouchMode
{
    None,
    Down,
    Move,
    Up
}
