/*
 * Loads GUI screens on demand from prefabs under "screens/", caches them, and moves between them
 * with a history stack. It also keeps a pool of reusable AudioSources for sound effects.
 * SwitchScreen parses a space-separated command, hides the current screen unless the new one
 * overlays it or the current one is a base screen, pushes it, and shows the new one.
 * MoveScreenBack pops that stack, recursing until it reaches the named screen. The static
 * CurManager must be assigned before PlaySoundFx is called.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class ScreenManager : ExtMonoBeh
{
    #region attribute
    private GuiScreen _curScreen;
    public static string StartupScreen;
    public static List<string> ValidTouch;

    /// <summary>
    /// Every screen ever created stays here; lookups match on the GameObject name.
    /// </summary>
    private readonly List<GuiScreen> _screens = new List<GuiScreen>();
    private readonly Stack<GuiScreen> _stack = new Stack<GuiScreen>();
    private readonly List<AudioSource> _sounds = new List<AudioSource>(); 

    #endregion

    public static ScreenManager CurManager { get; set; }

    #region List screens

    protected GuiScreen CreateScreen(string scrName)
    {
        var prefab = Resources.Load<GameObject>("screens/" + scrName);
        if (prefab == null)
        {
            Debug.LogError("screen not found: screens/" + scrName);
            return null;
        }

        var scr = Helper.Clone(prefab, transform);
        var c = scr.GetComponent<GuiScreen>();
        if (c == null)
        {
            Debug.LogError("Not found GuiScreen Component!");
            return null;
        }
        // Storing "x10/farm" under the name "farm" lets GetScreen find either name in the cache
        // instead of loading the prefab again.
        c.name = scrName == "x10/farm" ? "farm" : scrName;
        c.Visible = true;
        _screens.Add(c);
        return c;
    }

    public GuiScreen GetScreen(string scrName)
    {
        var searchName = scrName == "x10/farm" ? "farm" : scrName;
        for (var i = 0; i < _screens.Count; i++)
        {
            if (_screens[i].name == searchName)
            {
                return _screens[i];
            }
        }

        return CreateScreen(scrName);
    }


    public T GetScreen<T>() where T : GuiScreen
    {
        for (var i = 0; i < _screens.Count; i++)
        {
            if (_screens[i] is T)
            {
                return (T)_screens[i];
            }
        }

        return null;
    }

    public T GetScreen<T>(string scrName) where T : GuiScreen
    {
        var searchName = scrName == "x10/farm" ? "farm" : scrName;
        for (var i = 0; i < _screens.Count; i++)
        {
            if (_screens[i].name == searchName)
            {
                return _screens[i] as T;
            }
        }

        return CreateScreen(scrName) as T;
    }

    /// <summary>
    /// Returns true for any screen created so far, whether or not it is shown, and applies no
    /// "x10/farm" mapping.
    /// </summary>
    public bool IsScreenShowing(string scrName)
    {
        for (var i = 0; i < _screens.Count; i++)
        {
            if (_screens[i].name == scrName)
            {
                return true;
            }
        }

        return false;
    }

    #endregion

    public void SwitchScreen(string args)
    {
        // Format is "name [params [level]]", e.g. "shop gems 2" gives params "gems" and a level
        // from Helper.Parse("2", -1). Without a third token the level is 0.
        var a = args.Split(' ');
        var screenParams = a.Length > 1 ? a[1] : string.Empty;
        var screenLevel = a.Length > 2 ? Helper.Parse(a[2], -1) : 0;

        // "_back_ target" returns to the screen named by the second token, or one step back if
        // there is none.
        if (a[0] == "_back_")
        {
            MoveScreenBack(screenParams);
            return;
        }

        var screen = GetScreen(a[0]);

        if (screen == null)
        {
            return;
        }

        if (_curScreen != null)
        {
            if (!screen.IsOver && !_curScreen.IsBase)
            {
                _curScreen.OnHide();
            }
            // The previous screen is pushed even when it stays visible, so going back returns to
            // it.
            _stack.Push(_curScreen);
        }
        _curScreen = screen;
        _curScreen.SetShowParams(screenParams , screenLevel);
        SFX.SoundManager.PlaySoundClip(string.Empty, "bed_click");
        _curScreen.OnShow();

        OnSwitchScreen();
    }

    protected virtual void OnSwitchScreen()
    {
    }

    public void MoveScreenBack(string toScreen = "")
    {
        // Already on the target, so it is shown again without popping the stack.
        if (_curScreen.name == toScreen)
        {
            _curScreen.OnShow();
            OnSwitchScreen();
        }
        else
        {
            SoundExtention.PlaySound(transform, string.Empty, "popup_out");
            _curScreen.OnHide();
            // The screen is hidden before the stack is checked, so with an empty stack it stays
            // current but hidden.
            if (_stack.Count == 0)
            {
                return;
            }
            _curScreen = _stack.Pop();

            // An empty target means one step back. Otherwise each popped screen is hidden by the
            // recursive call until a name matches or the stack runs out.
            if (string.IsNullOrEmpty(toScreen) || _curScreen.name == toScreen)
            {
                _curScreen.OnShow();
                OnSwitchScreen();
            }
            else
            {
                MoveScreenBack(toScreen);
            }


        }
    }


    public bool IsStackEmpty
    {
        get { return _stack.Count == 0; }
    }

    public GuiScreen CurScreen
    {
        get { return _curScreen; }
    }

    public virtual bool IsSoundOn()
    {
        // With no user loaded, sound defaults to on.
        return DataStorage.User != null ? DataStorage.User.Sound : true;
    }

    public void PlaySound(string clip, int limitSame = 0)
    {
        if (!IsSoundOn())
        {
            return;
        }

        // Caps concurrent plays of one clip name. With limitSame 2 and two copies already playing,
        // the call is skipped. A value of 0 disables the cap.
        if (limitSame > 0)
        {
            var count = 0;
            for (var i = 0; i < _sounds.Count; i++)
            {
                if (_sounds[i].isPlaying && _sounds[i].clip.name == clip)
                {
                    count++;
                }
            }

            if (count >= limitSame)
            {
                return;
            }
        }

        var snd = ResStorage.GetSound("SFX_Music/game/" + clip);
        // Reuses the first idle source and adds a new AudioSource only when all are busy, so the
        // pool grows to the peak number of simultaneous sounds.
        for (var i = 0; i < _sounds.Count; i++)
        {
            if (!_sounds[i].isPlaying)
            {
                _sounds[i].clip = snd;
                _sounds[i].Play();
                return;
            }
        }

        _sounds.Add(gameObject.AddComponent<AudioSource>());
        _sounds[_sounds.Count - 1].clip = snd;
        _sounds[_sounds.Count - 1].Play();
    }

    public void StopSound(string clip)
    {
        for (var i = 0; i < _sounds.Count; i++)
        {
            if (_sounds[i].isPlaying && _sounds[i].clip.name == clip)
            {
                _sounds[i].Stop();
            }
        }
    }

    /// <summary>
    /// Throws if CurManager has not been assigned.
    /// </summary>
    public static void PlaySoundFx(string clip,int limitSame=0){
        CurManager.PlaySound(clip, limitSame);
    }
}
