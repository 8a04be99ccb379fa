/*
 * Pages through a set of season info screens with back and next buttons and shows the time left in
 * the current season. _index is the only paging state: OnShow resets it to 0, the buttons move it
 * within 0 to Screens.Length - 1, and SetViewScreen shows the matching screen and buttons. The
 * static ShowWindow decides at most once per call whether the new-season window or the old-season
 * result window opens.
 */
using System.Linq;
using theGame;
using UnityEngine;
using UnityEngine.UI;
using utils;

public class NewSeasonWindowWnd : GuiScreen
{
    public BtnComponent BtnLuckDay;
    public BtnComponent BtnBack;
    public BtnComponent BtnNext;

    public GameObject[] Screens;

    public Text TimeToEndSeasons;

    private int _index;

    protected override void OnStart()
    {
        base.OnStart();
        // The luck-day button only appears on the last page and leaves through the _back_ screen
        // name.
        BtnLuckDay.OnClickAction = () => ScreenManager.CurManager.SwitchScreen("_back_");
        BtnBack.OnClickAction = () =>
        {
            _index--;
            // Clamped so repeated back taps on the first page stay at 0.
            if (_index <= 0)
            {
                _index = 0;
            }
            SetViewScreen();
        };
        BtnNext.OnClickAction = () =>
        {
            _index++;
            if (_index >= Screens.Length)
            {
                _index = Screens.Length - 1;
            }
            SetViewScreen();
        };
        // The remaining time is computed once at start, not on each show; no text is set if no
        // season matches RatingManager's CurrentSeason.
        DbSeason currentSeason = DataStorage.Seasons.seasons.FirstOrDefault(x => x.season == TheGame.GetComponent<RatingManager>().CurrentSeason);
        if (currentSeason != null)
        {
            TimeToEndSeasons.text = Helper.GetReadableDeltaTime(currentSeason.finishTime - Helper.TimeStamp, 2);
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        _index = 0;
        SetViewScreen();
    }

    private void SetViewScreen()
    {
        for (int i = 0; i < Screens.Length; i++)
        {
            Screens[i].SetActive(i == _index);
        }
        // With a single screen, both arrows hide and the luck-day button shows at once.
        BtnBack.gameObject.SetActive(_index > 0);
        BtnNext.gameObject.SetActive(_index < Screens.Length - 1);
        BtnLuckDay.gameObject.SetActive(_index == Screens.Length - 1);
    }

    private void Update()
    {
    }

    public static void ShowWindow()
    {
        // Nothing opens during the main tutorial or when there is no RatingManager; otherwise
        // IsOldSeasons picks which of the two windows may open.
        if (Tutorial.Instance != null && !Tutorial.Instance.IsMainTutorial && TheGame.GetComponent<RatingManager>() != null)
        {
            var oldSeason = TheGame.GetComponent<RatingManager>().IsOldSeasons;
            int currentSeason = TheGame.GetComponent<RatingManager>().CurrentSeason;
            if (oldSeason)
            {
                // Opens only when the user data reports this season's window as not yet viewed,
                // and saves right after switching.
                if (!DataStorage.User.UserReputationRating.IsViewThisOldSeasons(currentSeason))
                {
                    ScreenManager.CurManager.SwitchScreen("result_season");
                    DataStorage.User.SaveGame(false);
                    Debug.LogError("show old season window");
                }
            }
            else
            {
                if (!DataStorage.User.UserReputationRating.IsViewThisNewSeasons(currentSeason))
                {
                    ScreenManager.CurManager.SwitchScreen("new_season_window");
                    DataStorage.User.SaveGame(false);
                    Debug.LogError("show new season window");
                }
            }
        }
    }
}
