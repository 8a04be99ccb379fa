/*
 * Serializable settings for one tutorial stage: camera lock, position and zoom, which interactions
 * are enabled, its scene (farm by default) and the touches it accepts.
 */
using System.Collections.Generic;
using UnityEngine;


[System.Serializable]
public class TutorialPos
{
    public string Stage;
    public bool CameraLock;
    public Vector3 CameraPos;
    public float CameraZoom;
    public TutorPhase Phase = TutorPhase.Start;
    public bool DragCraftState = true;
    public bool TapCraftState = true;
    public bool ThingsMove = true;
    public bool CraftTutorMode;
    public string Scene = "farm";
    public List<string> ValidTouches;

}
