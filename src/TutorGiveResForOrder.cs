/*
 * Makes the order at the configured index fulfillable. An order whose timer has already run out is
 * regenerated first, then each task's missing resource amount is granted and the order is marked
 * as not in the boat.
 */
using UnityEngine;
using utils;

/// <summary>
/// Действие дает пользователю недостающие ресурсы для заказа
/// </summary>
internal class TutorGiveResForOrder : TutorAction
{
    private readonly int _order;

    public TutorGiveResForOrder(JSONNode node)
    {
        _order = node.GetInt("Order", 0);
    }

    public override void DoStart()
    {
        base.DoStart();

        UserOrder order = DataStorage.User.GetOrders().Orders[_order];
        // A timer of zero or less skips regeneration; only a positive timestamp already in the
        // past counts as expired.
        if (order.Timer > 0 && order.Timer < Helper.TimeStamp)
        {
            DataStorage.User.GetOrders().GenerateOrder(order, 0, -1);
        }
        for (int j = 0; j < order.Tasks.Count; ++j)
        {
            DbRes task = order.Tasks[j];
            DbRes t_userRes = DataStorage.User.GetRes(task.Id);
            if (t_userRes.Val < task.Val)
            {
                DataStorage.User.GainReward(task.Id, task.Val - t_userRes.Val);
            }
        }
        order.InBoat = false;
    }
}
