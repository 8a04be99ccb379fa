using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One goal of a quest's match-3 level on the quest info screen: the goal's icon and how many are
/// needed.
/// </summary>
internal class QuestTaskItem : ExtMonoBeh
{
    [SerializeField] private Image _icon;
    [SerializeField] private Text _count;

    /// <summary>
    /// Reads a goal of the level JSON ("targetType", "count"). Statues (type 6) are counted in
    /// halves, so their count is shown halved, as on the level's own goal panel.
    /// </summary>
    public void Setup(utils.JSONNode target)
    {
        var type = target.GetInt("targetType", 0);
        var count = target.GetInt("count", 0);
        _icon.sprite = M3Storage.Storage.Targets[type];
        _count.text = (type == (int)Targets.CollectStatue ? count / 2 : count).ToString();
    }
}
