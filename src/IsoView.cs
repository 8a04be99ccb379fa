/*
 * Tilts the sprite object 45 degrees around the X axis when it wakes.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
internal class IsoView : ExtMonoBeh
{
    private void Awake()
    {
        transform.rotation = Quaternion.Euler(45, 0, 0);
    }
}
