using theGame;

namespace Farm
{
    /// <summary>
    /// Click role of a locked chunk's visual: selects the chunk and opens its purchase screen
    /// (BuyChunkWnd, screen "buy_chunk").
    /// </summary>
    public class ChunkSelect : FarmSelectable
    {
        public override void OnClick()
        {
            ChunkVisual visual = (ChunkVisual)View;
            TheGame.GetComponent<ChunkManager>().SelectedChunk = visual.ChunkInformation;
            ScreenManager.CurManager.SwitchScreen("buy_chunk");
        }
    }
}
