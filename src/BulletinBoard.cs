/*
 * Mirrors the user's orders on a Spine bulletin board with up to nine sheets, each with incoming,
 * completed and cancelled slot variants shown through alpha. Awake indexes the skeleton slots by
 * the number in their names. Update then recomputes each sheet's variant every frame from order
 * timers and the user's resources, and shows a countdown or completed marker for the order in the
 * boat. Clicks take the same boat and order screen path as the boat itself.
 */
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

internal class BulletinBoard : FarmSelectable
{
    private SkeletonAnimation _spine;

    private Canvas _progress;
    private Canvas _complete;
    private Text _timer;

    private Image _clickImage;

    private readonly Slot[] _incom = new Slot[9];
    private readonly Slot[] _cancel = new Slot[9];
    private readonly Slot[] _com = new Slot[9];

    private void Awake()
    {
        _spine = GetComponentInChildren<SkeletonAnimation>();

        if (_spine != null)
        {
            for (int i = 0; i < _spine.Skeleton.Slots.Count; i++)
            {
                var slotName = _spine.Skeleton.Slots.Items[i].data.name;
                if (slotName.StartsWith("sheetIncom"))
                {
                    // The index comes from Helper.Parse on the slot name, so each name must give a
                    // value from 0 to 8 to fit these nine-element arrays.
                    _incom[Helper.Parse(slotName, -1)] = _spine.Skeleton.Slots.Items[i];
                }
                else if (slotName.StartsWith("sheetCancel"))
                {
                    _cancel[Helper.Parse(slotName, -1)] = _spine.Skeleton.Slots.Items[i];
                }
                else if (slotName.StartsWith("sheetCom"))
                {
                    _com[Helper.Parse(slotName, -1)] = _spine.Skeleton.Slots.Items[i];
                }
            }
            _progress = GetChild<Canvas>("progress");
            _complete = GetChild<Canvas>("complete");
            _timer = GetChild<Text>("txt_time");
            _clickImage = GetChild<Image>("clickImage");
        }
        if (_clickImage != null)
        {
            _clickImage.gameObject.GetComponent<BtnComponent>().OnClickAction = OnClick;
        }
    }

    private void Update()
    {
        if (_spine == null) return;


        UserOrder order = null;
        var orders = DataStorage.User.GetOrders().Orders;
        // Only the first nine orders are drawn, and sheets without an order get alpha zero.
        for (int i = 0; i < _incom.Length; i++)
        {
            if (i < orders.Count)
            {
                var o = orders[i];
                bool completed = true;
                for (int j = 0; j < o.Tasks.Count; j++)
                {
                    // An order is complete when the user holds at least the required amount of
                    // every task resource.
                    if (o.Tasks[j].Val > DataStorage.User.GetRes(o.Tasks[j].Id).Val)
                    {
                        completed = false;
                        break;
                    }
                }
                // A sheet with Timer 0 shows complete or incoming depending on resources; any
                // positive Timer shows the cancel sheet instead.
                _incom[i].A = o.Timer == 0 && !completed ? 1f : 0f;
                _com[i].A = o.Timer == 0 && completed ? 1f : 0f;
                _cancel[i].A = o.Timer > 0 ? 1f : 0f;
                // If several orders are in the boat, the last one found wins.
                if (o.InBoat)
                    order = o;
            }
            else
            {
                _incom[i].A = 0f;
                _com[i].A = 0f;
                _cancel[i].A = 0f;
            }
        }

        // Progress and the countdown show while the finish time is still ahead, and complete shows
        // once it has passed; at the exact timestamp neither shows.
        _progress.gameObject.SetActive(order != null && order.Timer > Helper.TimeStamp);
        if (order != null && order.Timer > Helper.TimeStamp)
        {
            _timer.text = Helper.GetReadableDeltaTime((int)(order.Timer - Helper.TimeStamp));
        }

        _complete.gameObject.SetActive(order != null && order.Timer < Helper.TimeStamp);
    }

    public override void OnClick()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            LostConnectionWnd.CreateWindow(FarmContext.FarmVision.transform, "i_lost_conection", false);
            return;
        }

        Debug.Log("click bulletin board!!!");
        if (!FarmContext.Boat.IsReady || FarmContext.Boat.TakeGold(
            gameObject.transform.position + new Vector3(-0.5f, 0f, 3.5f))) return;
        ScreenManager.CurManager.SwitchScreen("order");
    }
}
