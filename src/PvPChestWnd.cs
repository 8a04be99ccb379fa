/*
 * Lists the PvP chests with their rating thresholds and marks which are reachable at the user's
 * combat rating. Items are built once in OnStart from DataStorage.Chests. Each show reads
 * CombatRating, updates the item states through SetActiveButton and scrolls to the chest it
 * picked. The farm view is hidden while this window shows and restored on hide. The run button
 * leaves for a waiting screen, or for a capacity screen when no chest slot is free.
 */
using UnityEngine;
using utils;

public class PvPChestWnd : GuiScreen
{
    public PvpChestItem Item;
    public Gui.ListComponent ListItems;
    public Gui.PvpChestItemRewards ChestItemRewards;
    public UnityEngine.UI.Text PvpDescription;

    private System.Collections.Generic.List<PvpChestItem> _pool = new System.Collections.Generic.List<PvpChestItem>();
    /// <summary>
    /// Replaced by CombatRating on each show.
    /// </summary>
    private int _curRating = 2800;
    private System.Collections.Generic.List<theGame.jmChest> _chests = new System.Collections.Generic.List<theGame.jmChest>();

    protected override void OnStart()
    {
        base.OnStart();
        _chests = DataStorage.Chests.chests;
        ListItems.Init();
        for (int i = 0; i < _chests.Count; i++)
        {
            PvpChestItem item = Instantiate(Item, Item.transform.parent);
            item.transform.localScale = Vector3.one;
            item.transform.position = Vector3.zero;
            item.Init(_chests[i].chest, _chests[i].needRating);
            SetActiveButton();
            item.OnActionRunPvpButton = RunPvPButton;
            item.OnActionRewardInChest = OnClickRewardInfoButton;
            ListItems.AddItem(item.GetComponent<Gui.ListComponentChild>());
            _pool.Add(item);
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        // The farm view is hidden while this window is open; OnHide shows it again.
        if (FarmContext.FarmVision != null)
        {
            FarmContext.FarmVision.OnHide();
        }

        _curRating = DataStorage.User.CombatRating;
        PvpDescription.text = Lang.Get("i_pvp_change_cups", _curRating);

        int index = SetActiveButton();
        ListItems.SetIndex(index, int.MaxValue);
    }

    /// <summary>
    /// Treats each chest as the band from its needRating up to the next chest's, with the last
    /// chest open-ended, and enables the run button on the band holding the rating. Example:
    /// thresholds 0, 1000 and 2000 with rating 1500 enable the second chest and return 1. The
    /// result is 0 when no band matches. Every chest whose threshold is at or below the rating is
    /// marked available.
    /// </summary>
    public int SetActiveButton()
    {
        int index = 0;
        for (int i = 0; i < _pool.Count; i++)
        {
            var item = _pool[i];
            if (i + 1 < _chests.Count)
            {
                if (_chests[i].needRating <= _curRating && _curRating < _chests[i + 1].needRating)
                {
                    item.SetActivePvPButton(true);
                    index = i;
                }
                else
                {
                    item.SetActivePvPButton(false);
                }
            }
            else
            {
                if (_chests[i].needRating <= _curRating)
                {
                    item.SetActivePvPButton(true);
                    index = i;
                }
            }

            if (_chests[i].needRating <= _curRating)
            {
                item.SetAvailable(true);
            }
            else
            {
                item.SetAvailable(false);
            }
        }
        return index;
    }

    public override void OnHide()
    {
        base.OnHide();
        if (FarmContext.FarmVision != null)
        {
            FarmContext.FarmVision.OnShow();
        }
    }

    private void Update()
    {
    }

    private void RunPvPButton(PvpChestItem item)
    {
        Manager.MoveScreenBack(string.Empty);
        // Closes this window first, then picks the next screen by whether a free chest slot
        // exists.
        if (DataStorage.User.IsAnyFreeChest())
        {
            Manager.SwitchScreen("pvp_waiting");
        }
        else
        {
            Manager.SwitchScreen("capacity_for_chest");
        }
    }

    private void OnClickRewardInfoButton(PvpChestItem item)
    {
        // Fills the rewards panel with the tapped chest's contents.
        ChestItemRewards.Init(item.GetContainer());
    }

    private void OnStartPvPGame()
    {
        DataStorage.User.SaveGame(false);
        ExchangeManager.Clean();
        ExchangeManagerView.Clean();
        Manager.MoveScreenBack(string.Empty);
        LoadingManager.LoadScene("m3_pvp");
    }
}
