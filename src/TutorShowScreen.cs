using utils;

/// <summary>
/// Действие показывает указанное окно пользователю
/// </summary>
internal class TutorShowScreen : TutorAction
{	
	private readonly string _screen;

	public TutorShowScreen(JSONNode node)
	{
		_screen = node.GetKey("Screen", string.Empty);
	}

	public override void DoStart()
	{
		base.DoStart();
		// Switches to the named screen with no wait.
		ScreenManager.CurManager.SwitchScreen(_screen); 
	}
}
