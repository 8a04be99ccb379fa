/// <summary>
/// Tracks a player's progress on an achievement with three reward tiers, whose targets are
/// Model.States[0..2].Counter. Rewarded marks claimed tiers, and the first unclaimed tier is the
/// one progress is measured against.
/// </summary>
public class UserAchiev
{
    public DbAchiev Model;
    public int Progress;
    public float NormalizedProgress;
    public bool[] Rewarded = new bool[3];

    /// <summary>
    /// With counters 10, 50 and 100, Progress 30 and only tier 0 claimed, the ratio is 30/50 = 0.6.
    /// Once all three tiers are claimed it still divides by tier 2.
    /// </summary>
    public void UpdateNormProgress()
    {
        if (!Rewarded[0])
        {
            NormalizedProgress = (float)Progress / (float)Model.States[0].Counter;
        }
        else if (!Rewarded[1])
        {
            NormalizedProgress = (float)Progress / (float)Model.States[1].Counter;
        }
        else
        {
            NormalizedProgress = (float)Progress / (float)Model.States[2].Counter;
        }
    }

    /// <summary>
    /// Returns false once all three tiers are claimed.
    /// </summary>
    public bool IsComplete()
    {
        if (!Rewarded[0])
        {
            return Progress >= Model.States[0].Counter;
        }
        else if (!Rewarded[1])
        {
            return Progress >= Model.States[1].Counter;
        }
        else if (!Rewarded[2])
        {
            return Progress >= Model.States[2].Counter;
        }
        return false;
    }

    /// <summary>
    /// Clamps Progress to the highest reached tier that is unclaimed, checking tier 2 first. With
    /// counters 10, 50 and 100, nothing claimed and Progress 60, the result is 50. Progress below
    /// every unclaimed reached tier resets to 0.
    /// </summary>
    public void CropProgress()
    {
        if (Progress >= Model.States[2].Counter && !Rewarded[2])
        {
            Progress = Model.States[2].Counter;
        }
        else if (Progress >= Model.States[1].Counter && !Rewarded[1])
        {
            Progress = Model.States[1].Counter;
        }
        else if (Progress >= Model.States[0].Counter && !Rewarded[0])
        {
            Progress = Model.States[0].Counter;
        }
        else
        {
            Progress = 0;
        }
    }
}
