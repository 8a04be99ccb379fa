/*
 * Opens the "rating" screen when the rating board is clicked.
 */
using UnityEngine;

public class RatingBoard : FarmSelectable
{
    void Start () 
	{
	}
	
	public override void OnClick()
	{
		Debug.Log ("click rating board!!!");
		ScreenManager.CurManager.SwitchScreen ("rating");
	}
}
