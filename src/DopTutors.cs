/// <summary>
/// Side tutorials, run apart from the main tutorial's phases. None is no side tutorial.
/// </summary>
public enum DopTutors
{
    None
}
