/// <summary>
/// The tutorial variant of the A/B test the user is in. As a startup setting, Tutorial_NONE means
/// "not forced".
/// </summary>
public enum TutorialABEnum
{
    Tutorial_NONE,
    Tutorial_ACTIVE,
    Tutorial_B
}
