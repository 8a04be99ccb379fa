using UnityEngine;
using UnityEngine.UI;

public class TouchCatcher : Button
{
	public bool IsDragingOtheButton;

	/// <summary>
	/// Is finger down on button. True all time, if draging
	/// </summary>
	/// <returns></returns>
	public bool IsDown()
	{
		// The flag keeps IsDown true while it is set, even when the button is not pressed.
		return IsDragingOtheButton || IsPressed();
	}
}
