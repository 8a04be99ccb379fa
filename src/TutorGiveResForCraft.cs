/*
 * Tops up the user's stock of each recipe ingredient for the configured resource so that _count
 * crafts can be made; a resource without a craft recipe makes the step do nothing.
 */
using utils;

/// <summary>
/// Действие дает пользователю ресурсы исходя из у него есть
/// </summary>
internal class TutorGiveResForCraft : TutorAction
{
    private readonly string _res;
    private readonly int _count;

    public TutorGiveResForCraft(JSONNode node)
    {
        _res = node.GetKey("Resource", string.Empty);
        _count = node.GetInt("Count", 1);
    }

    public override void DoStart()
    {
        base.DoStart();

        DbResParam param = DataStorage.Resources[_res];
        if (param.Craft == null)
        {
            return;
        }
        for (int i = 0; i < param.Craft.Recipe.Count; ++i)
        {
            DbRes task = param.Craft.Recipe[i];
            DbRes t_userRes = DataStorage.User.GetRes(task.Id);
            // Only the shortfall is granted, e.g. recipe needs 2, count 3, user holds 4: 6 - 4 = 2
            // are given, and surplus stock is left alone.
            if (t_userRes.Val < task.Val*_count)
            {
                DataStorage.User.GainReward(task.Id, task.Val*_count - t_userRes.Val);
            }
        }
    }
}
