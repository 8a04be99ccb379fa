/*
 * Opens the game's TCP connection in Init and updates it every frame. The connection sits in a
 * static field that CombatComponent reads in Init and MatchmakingComponent reads in Start, so this
 * component must initialize before them.
 */
using CmdNet;
using UnityEngine;

namespace theGame
{
  public class TcpNetComponent : TheGameComponent
  {
    public static Connection GameConnection;

    public TcpNetComponent()
    {
    }

    public void ConnectionToServer()
    {
      // Connects to the local machine on the port from GAME_TCP_PORT, or 33000 when it is unset. A
      // non-numeric value makes int.Parse throw before any connection is made. The callbacks are
      // attached only after StartWorkServer.
      GameConnection = new Connection("127.0.0.1", int.Parse(System.Environment.GetEnvironmentVariable("GAME_TCP_PORT") ?? "33000"));
      GameConnection.StartWorkServer();
      GameConnection.OnActionInClient = OnActionInClient;
      GameConnection.OnErrorInClient = OnErrorInClient;
    }

    private void OnErrorInClient(string error)
    {
      Debug.LogError("Error := " + error);
    }

    private void OnActionInClient()
    {
      // The login state decides whether a lost connection or a successful connection is logged.
      if (!GameConnection.IsLogin())
      {
        Debug.LogError("Client lost connection to server");
      }
      else
      {
        Debug.Log("Connection to server!");
      }
    }

    private void Update()
    {
      if (GameConnection != null)
      {
        GameConnection.Update();
      }
    }

    public override void Init()
    {
      base.Init();
      ConnectionToServer();
    }
  }
}
