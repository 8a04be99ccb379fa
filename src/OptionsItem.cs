/*
 * Options panel. Awake wires the exit, music, sound, language and wipe buttons and shows the music
 * and sound state through on/off objects. Update highlights the current language flag each frame,
 * and the game is saved whenever the panel is disabled. If no user is loaded, Awake sets nothing
 * up.
 */
using UnityEngine;
using UnityEngine.UI;
using utils;
using Gui;
using theGame;

public class OptionsItem : ExtMonoBeh
{
	public string NameLevelToExit = "farm";
	public BtnComponent ExitButton;
	public BtnComponent MusicButton;
	public BtnComponent SoundButton;
	public BtnComponent LangButton;
	public GameObject MusicOn;
	public GameObject MusicOff;
	public GameObject SoundOn;
	public GameObject SoundOff;
	Image _flagRus, _flagEng, _flagZho, _flagChi;
	
	BtnComponent _wipe;

	void OnDisable()
	{
		// Saving on every hide keeps the music and sound toggles without a separate save step.
		if(DataStorage.User != null)
			DataStorage.User.SaveGame(false);
	}

	void Awake()
	{
		// Without user data, no handlers are attached and the on/off objects stay as placed in the
		// scene.
		if(DataStorage.User == null)
			return;

		ExitButton.OnClickAction = delegate {
			LevelStats.Exit();
			// LevelStats.Exit runs before loading NameLevelToExit, which is "farm" unless changed
			// in the inspector.
			LoadingManager.LoadScene(NameLevelToExit);
		};

		MusicButton.OnClickAction = delegate {
			DataStorage.User.Music = !DataStorage.User.Music;
			SetMusic(DataStorage.User.Music);
		};

		SoundButton.OnClickAction = delegate {
			DataStorage.User.Sound = !DataStorage.User.Sound;
			SetSound(DataStorage.User.Sound);
		};

		// Any inspector value is replaced by the "btn_lang" child. The flags are looked up only
		// when it exists, and Update relies on that same check.
		LangButton = GetChild<BtnComponent>("btn_lang");
		if(LangButton != null){
			LangButton.OnClickAction = delegate {
				ScreenManager.CurManager.SwitchScreen("lang");
			};
			_flagRus = GetChild<Image>("rus");
			_flagEng = GetChild<Image>("eng");
			_flagZho = GetChild<Image>("zho");
			_flagChi = GetChild<Image>("chi");
		}

		_wipe = GetChild<BtnComponent>("btn_wipe");
		// In non-publishing builds, wipe clears the user, saves, and quits once the save
		// completes. In publishing builds the wipe button's parent is hidden.
		if(theGame.Startup.PublishingBuild == false)
		{
			if(_wipe != null)
			{
				_wipe.OnClickAction = () => {
					DataStorage.User.Wipe();
					DataStorage.User.NeedSaveGame(OnCompleteSave);
				};
			}
		}
		else
		{
			if(_wipe != null)
			{
				_wipe.gameObject.transform.parent.gameObject.SetActive(false);
			}
		}

		// During any tutorial phase, the "exit" and "home" buttons are hidden.
		if(DataStorage.User.TutorPos.Phase != TutorPhase.none)
		{
			var bCompo = GetChild<BtnComponent>("exit");
			if(bCompo != null)
				bCompo.gameObject.SetActive(false);

			bCompo = GetChild<BtnComponent>("home");
			if(bCompo != null)
				bCompo.gameObject.SetActive(false);
		}
		
		if(DataStorage.User != null)
		{
			SetMusic(DataStorage.User.Music);
			SetSound(DataStorage.User.Sound);
		}
	}

	void OnCompleteSave(string arg)
	{
		Application.Quit();
	}

	void Update()
	{
		if(LangButton != null){
			// At most one flag is enabled. If the language is none of these four, no flag shows.
			_flagRus.enabled = Lang.Instance.CurLang == SystemLanguage.Russian;
			_flagEng.enabled = Lang.Instance.CurLang == SystemLanguage.English;
			_flagZho.enabled = Lang.Instance.CurLang == SystemLanguage.ChineseSimplified;
			_flagChi.enabled = Lang.Instance.CurLang == SystemLanguage.ChineseTraditional;
		}
	}

	public void Init()
	{
	}

	void SetSound(bool active)
	{
		SoundOn.SetActive(active);
		SoundOff.SetActive(!active);
	}

	void SetMusic(bool active)
	{
		MusicOn.SetActive(active);
		MusicOff.SetActive(!active);
	}
}
