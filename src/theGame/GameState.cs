using CmdNet;
using Core;
using JetBrains.Annotations;
using theGame.Attack;
using theGame.Building;
using theGame.Events;
using theGame.Level;
using UnityEngine;
using UnityEngine.Events;
using HealthSystem = theGame.Level.HealthSystem;

namespace theGame
{
  public class GameState : TheGameComponent
  {
    //Map Scene
    public float FarmCameraZoom;

    /// <summary>
    /// The farm camera zoom starts at 19 on every Init.
    /// </summary>
    public override void Init()
    {
      base.Init();

      //Map Scene
      FarmCameraZoom = 19;
    }
  }
}
