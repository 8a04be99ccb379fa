/*
 * Tutorial action that, on start, applies one configured flag to both the soil ("seed") and craft
 * nodes of the farm screen, turning dragging on or off for both together; a missing "Enable" key
 * means off.
 */
using utils;

/// <summary>
/// Действие включает\выключает возможность перетаскивать объекты между граблями и грядками.
/// </summary>
internal class TutorDragCraftState : TutorAction
{
    private readonly bool _enable;

    public TutorDragCraftState(JSONNode node)
    {
        _enable = node.GetBool("Enable", false);
    }

    public override void DoStart()
    {
        base.DoStart();

        FarmWnd t_farm = ScreenManager.CurManager.GetScreen<FarmWnd>();
        t_farm.GetNode("seed").GetComponent<SoilNode>().SetDragEnable(_enable);
        t_farm.GetNode("craft").GetComponent<CraftNode>().SetDragEnable(_enable);
    }
}
