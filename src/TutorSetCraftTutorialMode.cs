using utils;

/// <summary>
/// Действие включает\выклюает у ферму графов граблей специальный режим для обучения
/// </summary>
internal class TutorSetCraftTutorialMode : TutorAction
{
    private readonly bool _enabled;

    public TutorSetCraftTutorialMode(JSONNode node)
    {
        _enabled = node.GetBool("Enabled", false);
    }

    public override void DoStart()
    {
        base.DoStart();

        FarmWnd t_farm = ScreenManager.CurManager.GetScreen<FarmWnd>("farm");
        CraftNode farmCraft = t_farm.GetNode("craft").GetComponent<CraftNode>();
        farmCraft.SetTutorialMode(_enabled);
    }
}	
