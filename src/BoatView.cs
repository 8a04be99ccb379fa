/*
 * Map view for the boat. On start it places the ship according to whether any order is currently
 * loaded in the boat. A collect call pays out the rewards of the first loaded order, regenerates
 * that order, saves, refreshes the controller and sends each reward to the GUI as a flying gain
 * from the tap position. IsReady and DoStart read and drive the controller's work state.
 */
using System.Collections.Generic;
using theGame;
using UnityEngine;

class BoatView : MapObjView
{
    public BoatController Controller;
    
	void Awake()
	{
		gameObject.AddComponent<ThingViewLink>().View = this;
	    AddFunc(MapObjType.Boat);
	}

	public void Start()
	{
	    // Only whether at least one order is in the boat matters, so the loop stops at the first
	    // hit.
	    bool inBoat = false;
	    var orders = DataStorage.User.GetOrders().Orders;
	    for(int i = 0; i < orders.Count; i++)
	    {
	        if(orders[i].InBoat)
	        {
	            inBoat = true;
	            break;
	        }
	    }

	    Controller.InitShipPosition(inBoat);
    }

    public void DoStart()
    {
        Controller.DoWork();
    }

    public bool IsReady
    {
        get
        {
            // The boat counts as ready exactly when its controller is not working.
            return !Controller.IsWork;
        }
    }

	/// <summary>
	/// Returns true only when at least one reward entry was collected and sent to the GUI.
	/// </summary>
	public bool TakeGold(Vector3 pos)
	{
		Debug.Log("Omggggg BOAT!!!!");
		
        List<KeyValuePair<string, int>> rewardList = new List<KeyValuePair<string, int>>();
	    bool endTime = false;
        var orders = DataStorage.User.GetOrders().Orders;
        for(int i = 0; i < orders.Count; i++)
        {
            var order = orders[i];
            // Only the first order flagged InBoat is paid; the break below leaves any later loaded
            // orders for another call.
            if(order.InBoat)
            {
                Debug.Log("index := " + i + " time := " + order.Timer + " inboat := " + order.InBoat + " id := " + order.Customer.Id);
                order.InBoat = false;
                for(int j = 0; j < order.Tasks.Count; j++)
                {
                    var or = order.Tasks[j].Cfg.Trade.OrderReward;
                    for(int k = 0; k < or.Count; k++)
                    {
                        // Each reward amount is scaled by the task's Val: a reward Val of 5 on a
                        // task with Val 3 gains 15.
                        DataStorage.User.GainReward(or[k].Id, or[k].Val * order.Tasks[j].Val);
                        endTime = true;
                        
                        rewardList.Add(new KeyValuePair<string, int>(or[k].Id, or[k].Val * order.Tasks[j].Val));
                    }
                }

                DataStorage.User.GetOrders().GenerateOrder(order, 0, -1);
	            DataStorage.User.IncAchiev(AchievType.OrdersBoardCount, null);
                break;
            }
        }
        
        // The save happens only when a reward was granted; an in-boat order with no reward entries
        // is cleared and regenerated without a save here.
        if(endTime)
            DataStorage.User.SaveGame(false);

        Controller.BoatRefresh();

	    SoundExtention.PlaySound(this.gameObject, string.Empty, "ship_click");

        if (rewardList.Count > 0)
        {
            SendFlyReward(rewardList, pos);
            return true;
        }

        return false;
    }

    public void SendFlyReward(List<KeyValuePair<string, int>> rewards, Vector3 pos)
    {
        foreach(var pair in rewards)
        {
            var res = DbRes.Create(pair.Key, pair.Value);
            // Every reward pair becomes its own GUI gain, all starting from the same position with
            // a fixed 400x400 size.
            theGame.TheGame.GetComponent<Gui.GuiScene>().Gained(pos, new Vector2(400, 400), res);
        }
    }
}
