/*
 * MapObjView.UpdateBox puts this on the chosen collider's object so a hit can reach its view.
 */
using UnityEngine;

internal class ThingViewLink : ExtMonoBeh
{
    public MapObjView View { get; set; }
}
