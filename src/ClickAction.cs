/*
 * Holds an action name on a game object for other code to read.
 */
using System;
using UnityEngine;

public class ClickAction : MonoBehaviour {
    public string Action;
}
