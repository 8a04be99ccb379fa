/*
 * Each click shows or hides Options and plays a popup sound. While ScreenManager restricts
 * touches, a click counts only if "btn_option" is allowed, and it is then reported to FarmContext.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonOptionItem : MonoBehaviour, IPointerClickHandler {
	public GameObject Options;

	void Start () {
	
	}
	
	void Update () {
	
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if(ScreenManager.ValidTouch != null){
			if(ScreenManager.ValidTouch.IndexOf("btn_option") == -1) return;
			FarmContext.OnValidTouchTouched("btn_option");
		}
		Options.SetActive(!Options.activeSelf);
		gameObject.PlaySound(string.Empty, "popup_select");
	}
}
