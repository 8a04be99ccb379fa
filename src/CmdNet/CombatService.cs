/*
 * Turns the local board's actions into requests for the TCP combat server. Each public Send method
 * copies its Unet model, field by field, into the matching protobuf model. It then passes that
 * model and its command code to the private Send, which wraps both in a SendObject under the
 * Combat category for the shared Connection. Nothing is queued or retried here: without a link,
 * Connection.Send drops the request and only reports it through OnErrorInClient.
 */
namespace CmdNet
{
    /// <summary>
    /// Sends the local board's actions to the TCP combat server: the Unet models the board makes go out in their
    /// protobuf form, under the Combat category.
    /// </summary>
    public class CombatService
    {
        /// <summary>
        /// Request codes, aligned with the server.
        /// </summary>
        private enum CombatCommand
        {
            /// <summary>
            /// Each value goes out as the message's command int32 after the Combat category, so
            /// renumbering one makes the server take it for another request.
            /// </summary>
            InitStoneFieldReq = 10,
            SwapStoneFieldReq = 11,
            CollectReq = 12,
            DropToReq = 13,
            SpawnReq = 14,
            SwitchMoveReq = 15,
            DestroyReq = 16
        }

        /// <summary>
        /// Shared with MatchmakingService; this class only writes to it, and Combat replies go to
        /// whatever handler is added for that category on the Connection.
        /// </summary>
        private readonly Connection _connection;

        public CombatService(Connection connection)
        {
            _connection = connection;
        }

        public void SendInitStoneField(UnetStonesModel model)
        {
            pStonesModel stones = new pStonesModel();
            foreach (UnetStoneModel stone in model.Stones)
            {
                pStoneModel item = new pStoneModel();
                item.PositionIndex = stone.PositionIndex;
                item.L0 = stone.L0;
                item.L1 = stone.L1;
                item.L2 = stone.L2;
                item.L5 = stone.L5;
                item.Color = stone.Color;
                // Unity's Vector3 has no protobuf form, so the current position and each entry of
                // Positions are rebuilt as pVector3, keeping their order.
                item.Position = new pVector3 { X = stone.Position.x, Y = stone.Position.y, Z = stone.Position.z };
                foreach (UnityEngine.Vector3 position in stone.Positions)
                {
                    item.Positions.Add(new pVector3 { X = position.x, Y = position.y, Z = position.z });
                }
                stones.Stones.Add(item);
            }
            Send(CombatCommand.InitStoneFieldReq, stones);
        }

        public void SendSwapStoneField(UnetSwapStonesModel model)
        {
            Send(CombatCommand.SwapStoneFieldReq, new pSwapStonesModel { PositionIndex = model.PositionIndex, To = model.To });
        }

        public void SendCollect(UnetCollectStoneModel model)
        {
            Send(CombatCommand.CollectReq, new pCollectStoneModel { PositionIndex = model.PositionIndex, NewL1 = model.NewL1, BigCombo = model.BigCombo });
        }

        public void SendDropTo(UnetDropToStoneModel model)
        {
            Send(CombatCommand.DropToReq, new pDropToStoneModel
            {
                PositionIndex = model.PositionIndex,
                To = model.To,
                Delay = model.Delay,
                Duration = model.Duration,
                River = model.River
            });
        }

        public void SendSpawn(UnetSpawnStoneModel model)
        {
            Send(CombatCommand.SpawnReq, new pSpawnStoneModel { PositionIndex = model.PositionIndex, Offset = model.Offset, L1 = model.L1 });
        }

        public void SendSwitchMove(UnetSwitchMoveModel model)
        {
            Send(CombatCommand.SwitchMoveReq, new pSwitchMoveModel { Next = model.Next });
        }

        public void SendDestroy(UnetDestroyStoneModel model)
        {
            Send(CombatCommand.DestroyReq, new pDestroyStoneModel { PositionIndex = model.PositionIndex, Cleanup = model.Cleanup, Delay = model.Delay });
        }

        /// <summary>
        /// Protobuf-net serializes the model by its runtime type, so any of the p models fits the
        /// object parameter; a null model would go out with an empty body.
        /// </summary>
        private void Send(CombatCommand command, object model)
        {
            SendObject sendObject = new SendObject();
            sendObject.category = ECategory.Combat;
            sendObject.command = (int)command;
            sendObject.obj = model;
            _connection.Send(sendObject);
        }
    }
}
