/*
 * Storage objects get this behaviour, which adds nothing to FarmSelectable.
 */
using UnityEngine;

internal class Storage : FarmSelectable
{

}
