/*
 * Hides farm vision nodes on start: with no "Node" key every node is hidden through HideNodes,
 * otherwise only the named node's game object is deactivated.
 */
using utils;

/// <summary>
/// Действие скрывает элемента фермы
/// </summary>
internal class TutorHideFarmNode : TutorAction
{
    private readonly string _node;

    public TutorHideFarmNode(JSONNode node)
    {
        _node = node.GetKey("Node", string.Empty);
    }

    public override void DoStart()
    {
        base.DoStart();

        if (string.IsNullOrEmpty(_node))
        {
            FarmContext.FarmVision.HideNodes();
        }
        else
        {
            FarmContext.FarmVision.GetNode(_node).gameObject.SetActive(false);
        }
    }
}
