using System;
using System.Collections.Generic;
using System.Threading;
using CmdNet;
using theGame;
using Xunit;

namespace Game.Tests
{
    /// <summary>PvP over the TCP connection to the game server stand-in's TCP side.</summary>
    public class TcpPvpTests
    {
        /// <summary>Keeps the combat messages a connection receives.</summary>
        private sealed class CombatInbox : IResponseHandler
        {
            public readonly List<KeyValuePair<int, byte[]>> Messages = new List<KeyValuePair<int, byte[]>>();

            public void HandleResponse(int command, byte[] data)
            {
                Messages.Add(new KeyValuePair<int, byte[]>(command, data));
            }
        }

        /// <summary>
        /// The game's TCP components (on TheGame from the first scene) and a second client find each other, accept,
        /// get the start model, and a move sent through CombatComponent reaches the other side. TcpNetComponent keeps
        /// its connection in a static, so the second client is a plain Connection with its MatchmakingService.
        /// </summary>
        [Fact]
        public void TwoClientsFindEachOtherAcceptAndAMoveReachesTheOtherSide()
        {
            try
            {
                using (GameRun run = new GameRun())
                {
                    Assert.True(run.SignIn());
                    MatchmakingComponent matchmaking = TheGame.GetComponent<MatchmakingComponent>();
                    CombatComponent combat = TheGame.GetComponent<CombatComponent>();

                    Connection rival = new Connection("127.0.0.1", int.Parse(Environment.GetEnvironmentVariable("GAME_TCP_PORT")));
                    CombatInbox rivalInbox = new CombatInbox();
                    rival.AddResponseHandler(ECategory.Combat, rivalInbox);
                    rival.StartWorkServer();
                    Func<Func<bool>, bool> wait = condition => run.RunUntil(() =>
                    {
                        rival.Update();
                        if (condition())
                            return true;
                        Thread.Sleep(5);
                        return false;
                    });
                    Assert.True(wait(() => TcpNetComponent.GameConnection.IsLogin() && rival.IsLogin()));

                    int asked = 0;
                    pStartCombatModel myStart = null;
                    pStartCombatModel rivalStart = null;
                    matchmaking.OnActionAcceptStartGame = () => asked++;
                    matchmaking.OnActionStartGame = model => myStart = model;
                    rival.MatchmakingService.OnActionAcceptStartGame = () => asked++;
                    rival.MatchmakingService.OnActionStartGame = model => rivalStart = model;

                    matchmaking.StartFindCombat();
                    rival.MatchmakingService.StartFindCombat(new pCombatUserModel { UserId = 9001, UserName = "Rival", IconId = "icon1" }, null, null);
                    Assert.True(wait(() => asked == 2));

                    matchmaking.AcceptStartGame();
                    rival.MatchmakingService.AcceptStartGame();
                    Assert.True(wait(() => myStart != null && rivalStart != null));
                    Assert.Equal("Rival", myStart.UserModel.UserName);
                    Assert.Equal(DataStorage.User.UserId, rivalStart.UserModel.UserId);

                    combat.Setup(myStart);
                    Assert.NotNull(combat.LevelData);
                    combat.ActionSwitchMove((int)UNetRole.Client);
                    Assert.True(wait(() => rivalInbox.Messages.Count == 1));
                    Assert.Equal(15, rivalInbox.Messages[0].Key);
                    Assert.Equal((int)UNetRole.Client, ProtoHelper.ProtoDeserialize<pSwitchMoveModel>(rivalInbox.Messages[0].Value).Next);

                    // A river drop keeps its flag on the way to the other side.
                    UnityEngine.GameObject cellObject = new UnityEngine.GameObject("cell");
                    new UnityEngine.GameObject("stone").AddComponent<UnityEngine.UI.Image>().transform.SetParent(cellObject.transform);
                    Combat.StoneCellPvP cell = cellObject.AddComponent<Combat.StoneCellPvP>();
                    combat.ActionDropTo(cell, cell, 0f, 0.2f, true);
                    Assert.True(wait(() => rivalInbox.Messages.Count == 2));
                    Assert.True(ProtoHelper.ProtoDeserialize<pDropToStoneModel>(rivalInbox.Messages[1].Value).River);
                }
            }
            finally
            {
                TcpNetComponent.GameConnection = null;
            }
        }
    }
}
