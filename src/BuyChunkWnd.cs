/*
 * Shows the cost and requirements of unlocking the selected map chunk, and buys it. OnShow
 * rebuilds two grids of ChunkItem rows from the chunk's DbChunk record: one row per price, and
 * under requirements a level row plus one row per resource. If any requirement row's Init returns
 * false, the disabled open button replaces the active one. Clicking open checks the price through
 * NotEnoughWnd, and BuyChunk then pays through the user data, unlocks the chunk, saves and sends
 * an analytics event. Each step looks the chunk up again from ChunkManager.SelectedChunk.
 */
using UnityEngine;
using UnityEngine.Events;
using theGame;

class BuyChunkWnd : GuiScreen
{
    public ChunkItem item;

    GameObject _disableButton;
    GameObject _activeButton;

    Transform _rootForPrice;
    Transform _rootForReq;

    protected override void OnStart()
    {
        base.OnStart();

        _rootForPrice = GetChild<Transform>("grid_price");
        _rootForReq = GetChild<Transform>("grid_require");

        _disableButton = GetChild<Transform>("btn_open_disable").gameObject;
        _activeButton = GetChild<Transform>("btn_open").gameObject;
    }

    public override void OnShow()
    {
        base.OnShow();

        // Rows from the previous show are removed first; with no selected chunk, or no DbChunk
        // entry for it, the grids stay empty.
        Clear();

        Chunk chunk = TheGame.GetComponent<ChunkManager>().SelectedChunk;

        if (chunk == null)
        {
            return;
        }

        DbChunk dbChunk = null;

        if (DataStorage.Chunks.ContainsKey(chunk.ID))
        {
            dbChunk = DataStorage.Chunks[chunk.ID];
        }

        if (dbChunk == null)
        {
            return;
        }

        foreach (var price in dbChunk.ChunkPrices)
        {
            CreateItem(_rootForPrice, price);
        }

        bool isActiveBtn = true;
        // The level requirement becomes a DbPrice built from "level:xp", so level 5 gives "5:xp";
        // its result sets the starting state of the button.
        isActiveBtn = CreateItem(_rootForReq, new DbPrice(dbChunk.ChunkRequirements.Level + ":xp"));
        foreach (var res in dbChunk.ChunkRequirements.Resources)
        {
            if (!CreateItem(_rootForReq, res))
            {
                isActiveBtn = false;
            }
        }

        if(!isActiveBtn)
        {
            _activeButton.SetActive(false);
            _disableButton.SetActive(true);
        }
        else
        {
            _activeButton.SetActive(true);
            _disableButton.SetActive(false);
        }
    }

    protected override void OnBtnClick(string btn, ClickAction action)
    {
        if (btn == "btn_open")
        {
            PayOrder();
        }
        else
        {
            base.OnBtnClick(btn, action);
        }
    }

    void PayOrder()
    {
        Chunk chunk = TheGame.GetComponent<ChunkManager>().SelectedChunk;

        DbChunk dbChunk = null;

        if (DataStorage.Chunks.ContainsKey(chunk.ID))
        {
            dbChunk = DataStorage.Chunks[chunk.ID];
        }

        if (dbChunk == null)
        {
            return;
        }

        // ShowForPrice returning false means the price is on hand and the chunk is bought at once;
        // cancelling the not-enough prompt moves back a screen.
        var hasNot = NotEnoughWnd.ShowForPrice(dbChunk.GetDbRes(), () =>
        {
            BuyChunk();
        }, () => {OnHideWindowAction();} );

        if (hasNot == false)
        {
            BuyChunk();
        }
    }

    void BuyChunk()
    {
        Chunk chunk = TheGame.GetComponent<ChunkManager>().SelectedChunk;

        DbChunk dbChunk = null;

        if (DataStorage.Chunks.ContainsKey(chunk.ID))
        {
            dbChunk = DataStorage.Chunks[chunk.ID];
        }

        if (dbChunk == null)
        {
            return;
        }

        // PayOrder is given the resource requirements, the prices and the level. Only when it
        // returns true is the chunk unlocked, the selection cleared and the manager updated.
        if (DataStorage.User.PayOrder(dbChunk.ChunkRequirements.Resources, dbChunk.ChunkPrices, dbChunk.ChunkRequirements.Level))
        {
            DataStorage.User.GainChunk(chunk.ID);
            chunk.IsBlockedChunk = false;
            TheGame.GetComponent<ChunkManager>().SelectedChunk = null;
            TheGame.GetComponent<ChunkManager>().UpdateInformation();
            DataStorage.User.SaveGame(false);

            // The analytics event reports only the first price's type and count.
            TimeSendAnalytic.Send(AnaliticsCategory.farm, CmdNet.AnaliticModelBuyChunk.Get(chunk.ID, dbChunk.ChunkPrices[0].TypeValue, dbChunk.ChunkPrices[0].CountValue));
        }

        // The screen moves back whether or not the payment succeeded.
        Manager.MoveScreenBack();
    }

    void OnHideWindowAction()
    {
        Manager.MoveScreenBack();
    }

    bool CreateItem(Transform goRoot, DbPrice ch)
    {
        // Each row is a copy of the template item placed under the given grid, and its Init result
        // is what OnShow uses to enable the open button.
        ChunkItem g = ChunkItem.Instantiate(item, goRoot);
        g.gameObject.SetActive(true);

        return g.Init(ch.TypeValue, ch.CountValue);
    }

    void Clear()
    {
        ChunkItem[] items = _rootForPrice.GetComponentsInChildren<ChunkItem>();
        foreach (var item in items)
        {
            // DestroyImmediate removes the old rows at once, before OnShow adds new ones in the
            // same call.
            ChunkItem.DestroyImmediate(item.gameObject);
        }

        items = _rootForReq.GetComponentsInChildren<ChunkItem>();
        foreach (var item in items)
        {
            ChunkItem.DestroyImmediate(item.gameObject);
        }
    }
}
