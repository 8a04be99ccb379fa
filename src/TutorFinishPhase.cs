/*
 * Marks the configured phase completed, starts the next phase unless it is Start, then saves the
 * game with a fresh tutorial position that holds only the next phase. Missing keys default to
 * Start for the finished phase and Complete for the next one.
 */
using UnityEngine;
using utils;

/// <summary>
/// Действие завершает текущую фазу обучения и запускает следующую
/// </summary>
internal class TutorFinishPhase : TutorAction
{
    private readonly TutorPhase _type;
    private readonly TutorPhase _nextPhase;

    public TutorFinishPhase(JSONNode node)
    {
        _type = node.GetEnum("Type", TutorPhase.Start);
        _nextPhase = node.GetEnum("NextPhase", TutorPhase.Complete);
    }

    public override void DoStart()
    {
        base.DoStart();

        Tutorial.SetPhaseCompleted(_type);
        
        // Start acts as "no next phase" here, though it is still written to the save below.
        if (_nextPhase != TutorPhase.Start)
        {
            Tutorial.Instance.StartPhase(_nextPhase, string.Empty);
        }

        TutorialPos t_save = new TutorialPos();
        t_save.Phase = _nextPhase;

        DataStorage.User.TutorPos = t_save;
        DataStorage.User.SaveGame(false);
    }
}
