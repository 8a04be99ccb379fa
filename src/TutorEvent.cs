/// <summary>
/// Events of the game that tutorial steps wait for.
/// </summary>
public enum TutorEvent
{
    M3Win
}
