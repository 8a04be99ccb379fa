/*
 * Shows the order board. Six pooled order slots are kept, and slots with no order are set up
 * empty. The selected order shows its tasks in four pooled task rows and its rewards merged into
 * two slots when its Timer is zero, or a countdown with a diamond speed-up price when it is on
 * timer. Sending the ship pays every task resource, starts the boat and puts the order on an 11
 * second timer; discarding puts it on the OrdersCooldown timer. Update regenerates orders whose
 * timer has passed and redraws the countdown, and both completing and discarding send an analytics
 * event built from tasks and rewards.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

class BulletinBoardWnd : GuiScreen
{

    TaskItem _sampleTask;
    readonly List<TaskItem> _poolTasks = new List<TaskItem>();

    OrderItem _sampleOrder;
    readonly List<OrderItem> _poolOrders = new List<OrderItem>();

    Image _customerIcon;

    Text _reward0Val, _reward1Val;

    Image _reward0Icon, _reward1Icon;

    ButtonAnims _btnComplete;

    DbRes _reward0 = new DbRes();

    DbRes _reward1 = new DbRes();

    Text _time, _price;

    OrderItem _curOrder;

    protected override void OnStart()
    {
        base.OnStart();

        _sampleTask = GetChild<TaskItem>("order");
        // Task rows are indexed by task number in OnSelectOrder, so an order is expected to have
        // at most four tasks, the size of this pool.
        Helper.ResizePool(_poolTasks, _sampleTask, 4);

        _sampleOrder = GetChild<OrderItem>("item");

        _customerIcon = GetChild<Image>("icon_order_house");
        _reward0Val = Helper.GetChild<Text>(GetNode("current_order"), "txt_reward0");
        _reward1Val = Helper.GetChild<Text>(GetNode("current_order"), "txt_reward1");
        _reward0Icon = Helper.GetChild<Image>(GetNode("current_order"), "icon_reward0");
        _reward1Icon = Helper.GetChild<Image>(GetNode("current_order"), "icon_reward1");

        _time = GetChild<Text>("txt_time");
        _price = GetChild<Text>("txt_price");

        _btnComplete = GetChild<ButtonAnims>("btn_order");
    }

    public override void OnShow()
    {
        base.OnShow();

        // The order pool is sized to six on each show, and OnCreateOrder wires the change and
        // select events of newly created items.
        Helper.ResizePool(_poolOrders, _sampleOrder, 6, OnCreateOrder);

        var orders = DataStorage.User.GetOrders().Orders;
        for (var i = 0; i < _poolOrders.Count; ++i)
        {
            if (i < orders.Count)
            {
                _poolOrders[i].Setup(orders[i], false);
            }
            else
            {
                // Slots past the user's order count are set up with no order.
                _poolOrders[i].Setup(null, false);
            }
        }

        // The first slot is selected on the first show; later shows keep the last selection.
        if (_curOrder == null)
        {
            OnSelectOrder(_poolOrders[0]);
        }
        else
        {
            OnSelectOrder(_curOrder);
        }
    }

    void OnCreateOrder(OrderItem item)
    {
        item.name = "order" + _poolOrders.Count;
        item.OnChange += OnChangeOrder;
        item.OnSelect += OnSelectOrder;
    }

    void OnChangeOrder(OrderItem item)
    {
        // Discarding an order puts it on cooldown: its Timer becomes the current timestamp plus
        // OrdersCooldown.
        item.Order.Timer = Helper.TimeStamp + DataStorage.Constants.OrdersCooldown;
        item.Setup(item.Order, true);

        OnSelectOrder(item);

        DataStorage.User.SaveGame(false);
        // OnSelectOrder skips InitRewards for an order on timer, so it is called here to fill the
        // rewards for the analytics string.
        InitRewards(item);

        string req = string.Empty;
        string rewards = string.Empty;
        foreach (var res in _curOrder.Order.Tasks)
        {
            if (req.Length > 0)
            {
                req += ",";
            }

            // Requirements are joined as Val:Id pairs; for example, tasks of 3 x and 2 y give
            // "3:x,2:y".
            req += res.Val + ":" + res.Id;
        }

        rewards = _reward0.Val + ":" + _reward0.Id + "," + _reward1.Val + ":" + _reward1.Id;
        theGame.TimeSendAnalytic.Send(AnaliticsCategory.farm, CmdNet.AnaliticModelUserDeleteOrder.Get(req, rewards, _curOrder.Order.FirstTimeViewOrder));
    }

    void OnSelectOrder(OrderItem item)
    {
        if(_curOrder != null)
        {
            // The previous selection is redrawn as unselected before the new item takes over.
            _curOrder.Setup(_curOrder.Order, false);
        }

        for(var i = 0; i < _poolTasks.Count; ++i)
        {
            _poolTasks[i].Setup(null);
        }

        _curOrder = item;

        // This flag records that the order was selected while on timer, so Update can reselect it
        // once its Timer is back to zero.
        if (_curOrder.Order != null && _curOrder.Order.Timer > 0)
        {
            _curOrder.OrderInTimerAndSelected = true;
        }
        else
        {
            _curOrder.OrderInTimerAndSelected = false;
        }

        if (_curOrder != null && _curOrder.Order != null && _curOrder.Order.FirstTimeViewOrder < 1)
        {
            // The first view of an order is stamped with the current time, and the analytics
            // events report it later.
            _curOrder.Order.FirstTimeViewOrder = Helper.TimeStamp;
        }

        if (_curOrder != null && _curOrder.Order != null)
        {
            for (var i = 0; i < _curOrder.Order.Tasks.Count; ++i)
            {
                // Task rows are filled only for an active order; an order on timer gets empty
                // rows.
                _poolTasks[i].Setup(_curOrder.Order.Timer == 0 ? _curOrder.Order.Tasks[i] : null);
            }

            _curOrder.Setup(_curOrder.Order, true);

            // current_order shows tasks and rewards for an active order, and new_order shows the
            // countdown and speed-up for an order on timer.
            GetNode("current_order").SetActive(_curOrder.Order.Timer == 0);
            GetNode("new_order").SetActive(_curOrder.Order.Timer > 0);

            _customerIcon.sprite = ResStorage.GetSprite(_curOrder.Order.Customer.Icon);

            if (_curOrder.Order.Timer == 0)
            {
                InitRewards(_curOrder);

                _reward0Val.text = _reward0.Val.ToString();
                _reward0Icon.sprite = ResStorage.GetSprite(_reward0.Cfg.Graphics.Icon);

                _reward1Val.text = _reward1.Val.ToString();
                // The second reward slot is hidden when the tasks yield only one kind of reward.
                _reward1Val.gameObject.SetActive(_reward1.Val > 0);
                _reward1Icon.gameObject.SetActive(_reward1.Val > 0);
                if (_reward1.Val > 0)
                {
                    _reward1Icon.sprite = ResStorage.GetSprite(_reward1.Cfg.Graphics.Icon);
                }
            }
        }
        else
        {
            HideNodes();
        }
    }

    /// <summary>
    /// Merges the rewards of all tasks into two slots. Each reward adds its Val times the task's
    /// Val; the first reward id fills _reward0, a different id fills _reward1, and a repeated id
    /// adds to its slot. A slot counts as free while its Val is zero, and a third distinct id is
    /// dropped. Example: a task asking 3 of an item whose OrderReward lists 10 of a and 2 of b
    /// gives _reward0 = 30 of a and _reward1 = 6 of b.
    /// </summary>
    void InitRewards (OrderItem orderItem)
    { 
        _reward0.Val = 0;
        _reward1.Val = 0;

        for (var i = 0; i < orderItem.Order.Tasks.Count; ++i)
        {
            var req = orderItem.Order.Tasks[i];
            var rewardsList = req.Cfg.Trade.OrderReward;

            for (var j = 0; j < rewardsList.Count; ++j)
            {
                if (_reward0.Val == 0 || _reward0.Id == rewardsList[j].Id)
                {
                    _reward0.Id = rewardsList[j].Id;
                    _reward0.Cfg = rewardsList[j].Cfg;
                    _reward0.Val += rewardsList[j].Val * req.Val;
                }
                else if (_reward1.Val == 0 || _reward1.Id == rewardsList[j].Id)
                {
                    _reward1.Id = rewardsList[j].Id;
                    _reward1.Cfg = rewardsList[j].Cfg;
                    _reward1.Val += rewardsList[j].Val * req.Val;
                }
            }
        }
    }

    protected override void OnBtnClick(string btn, ClickAction action)
    {
        if(btn == "btn_speedup_order")
        {
            // The seconds left set the diamond price through TimerCost; a price of zero or below,
            // or too few diamonds, sends the player to the bank screen instead.
            int timeLeft = (int)(_curOrder.Order.Timer - Helper.TimeStamp);
            int price = DataStorage.Constants.TimerCost.GetVal(timeLeft);

            DbRes dia = DataStorage.User.GetRes("diamond");

            if (dia.Val >= price && price > 0)
            { 
                DataStorage.User.PayRes("diamond", price);
                // The paid order is passed to GenerateOrder, then redrawn, reselected and saved.
                DataStorage.User.GetOrders().GenerateOrder(_curOrder.Order);

                _curOrder.Setup(_curOrder.Order, true);
                OnSelectOrder(_curOrder);
                DataStorage.User.SaveGame(false);                
            }
            else
            {
                OnHide();
                ScreenManager.CurManager.SwitchScreen("bank real");                
            }
        }
        else if(btn == "btn_order" && FarmContext.Boat.IsReady)
        {
            // Completing is only possible while the boat is ready. ShowForPrice returns false when
            // every task resource is on hand, and the ship then leaves at once; otherwise SendShip
            // is left to its callback.
            var hasNot = NotEnoughWnd.ShowForPrice(_curOrder.Order.Tasks, () =>
            {
                SendShip();
            }, null);

            if(hasNot == false)
            {
                Debug.Log("cur timer := " + _curOrder.Order.Timer);
                SendShip();
            }
        }
        else
        {
            base.OnBtnClick(btn, action);
        }
    }

    void SendShip()
    {
        for(int i=0;i<_curOrder.Order.Tasks.Count; ++i)
        {
            // Each task's resource amount is paid before the boat starts.
            DataStorage.User.PayRes(_curOrder.Order.Tasks[i]);
        }       

        FarmContext.Boat.DoStart();
        _curOrder.Order.InBoat = true;
        // The shipped order gets an 11 second timer, after which Update regenerates it.
        _curOrder.Order.Timer = Helper.TimeStamp + 11;

        theGame.TheGame.GetComponent<Gui.GuiScene>().Refresh();        
        DataStorage.User.SaveGame(false);
        Manager.MoveScreenBack();

        string req = string.Empty;
        string rewards = string.Empty;
        foreach (var res in _curOrder.Order.Tasks)
        {
            if (req.Length > 0)
            {
                req += ",";
            }

            req += res.Val + ":" + res.Id;
        }

        // The rewards are the ones InitRewards stored when this active order was selected.
        rewards = _reward0.Val + ":" + _reward0.Id + "," + _reward1.Val + ":" + _reward1.Id;
        theGame.TimeSendAnalytic.Send(AnaliticsCategory.farm, CmdNet.AnaliticModelUserCompletedOrder.Get(req, rewards, _curOrder.Order.FirstTimeViewOrder));

    }

    void Update()
    {
        // check orders refresh
        for(var i = 0; i < _poolOrders.Count; ++i)
        {
            var order = _poolOrders[i].Order;
            // An order whose timer has passed is regenerated in place and redrawn, and it keeps
            // its selected look if it is the current order.
            if( order != null && order.Timer > 0 && order.Timer < Helper.TimeStamp)
            {
                DataStorage.User.GetOrders().GenerateOrder(order);
                _poolOrders[i].Setup(order, (_curOrder == _poolOrders[i]));
            }
        }

        // update timer
        if (_curOrder != null && _curOrder.Order != null)
        { 
            if(_curOrder.Order.Timer > 0)
            {
                // The countdown text and the speed-up price are recomputed every frame from the
                // seconds left.
                int timeLeft = (int)(_curOrder.Order.Timer - Helper.TimeStamp);
                _time.text = Helper.GetReadableDeltaTime(timeLeft, 2);

                int price = DataStorage.Constants.TimerCost.GetVal(timeLeft);
                _price.text = price.ToString();
            }
            else if(_curOrder.OrderInTimerAndSelected)
            {
                // An order selected during its cooldown has its Timer back at zero, so it is
                // reselected to switch to the task view.
                OnSelectOrder(_curOrder);
            }
        }
    } 
}
