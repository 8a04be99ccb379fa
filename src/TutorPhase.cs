/// <summary>
/// Phase of the main tutorial, saved in TutorialPos.Phase as a number. none (0) means no tutorial
/// phase is running; a new user starts at Start; Complete is the phase after the last one.
/// </summary>
public enum TutorPhase
{
    none,
    Start,
    Complete
}
