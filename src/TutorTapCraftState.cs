/*
 * Turns tapping on the farm screen's soil ("seed") node on or off from the "Enable" flag, which
 * defaults to off when absent.
 */
using utils;

/// <summary>
/// Действие включает\выключает возможность нажатия на грядки.
/// </summary>
internal class TutorTapCraftState : TutorAction
{
    private readonly bool _enable;

    public TutorTapCraftState(JSONNode node)
    {
        _enable = node.GetBool("Enable", false);
    }

    public override void DoStart()
    {
        base.DoStart();

        FarmWnd t_farm = ScreenManager.CurManager.GetScreen<FarmWnd>();
        t_farm.GetNode("seed").GetComponent<SoilNode>().SetTapEnable(_enable);
    }
}
