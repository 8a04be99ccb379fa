/// <summary>
/// Selectable that forwards clicks to the QuestGiver on the same GameObject, without calling
/// base.OnClick.
/// </summary>
public class QuestGiverView : FarmSelectable
{
    private QuestGiver _questGiver;
             
    protected override void OnAwake()
    {
        _questGiver = GetComponent<QuestGiver>();
    }

    public override void OnClick()
    {
        _questGiver.OnClickForQuest();
    }
}
