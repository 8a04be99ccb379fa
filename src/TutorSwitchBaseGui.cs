using utils;

/// <summary>
/// Действие возвращает указанный экран в базовое состояние (state none)
/// </summary>
internal class TutorSwitchBaseGui : TutorAction
{
    private readonly string _gui;

    public TutorSwitchBaseGui(JSONNode node)
    {
        // Defaults to the farm screen.
        _gui = node.GetKey("Screen", "farm");
    }

    public override void DoStart()
    {
        // base.DoStart is not called here.
        ScreenManager.CurManager.MoveScreenBack(_gui);
    }
}
