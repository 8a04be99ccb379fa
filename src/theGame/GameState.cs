/*
 * Holds shared game-state values; Init sets the map scene camera zoom to 19, overwriting any
 * earlier value.
 */
using CmdNet;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;

namespace theGame
{
  public class GameState : TheGameComponent
  {
    //Map Scene
    public float FarmCameraZoom;

    public override void Init()
    {
      base.Init();

      //Map Scene
      FarmCameraZoom = 19;
    }
  }
}
