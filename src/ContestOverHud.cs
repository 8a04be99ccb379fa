/*
 * Shows a season-contest badge with a countdown and opens the rating screen when it is tapped.
 * Awake reads the current season number from RatingManager, or keeps -1 if that component is
 * absent, finds that season's record and hides the badge if the season has already finished. Each
 * frame, Update switches between a compact info image near the screen edges and the full progress
 * image elsewhere. It also counts down to the season's start or finish, and keeps retrying the
 * lookup while no running season is known.
 */
using System.Linq;
using theGame;
using UnityEngine;
using UnityEngine.UI;
using utils;

class ContestOverHud : ExtMonoBeh
{
    private Image _progress;
    private Image _info;
    
    private Text _season;
    private Text _time;
    
    private Transform _self;
    
    /// <summary>
    /// -1 until RatingManager supplies a season number; a lookup with -1 matches only a season
    /// record numbered -1.
    /// </summary>
    private int _currentSeasons = -1;
    private DbSeason _dbSeason;
    
    void Awake()
    {
        _self = transform;
        _info = GetChild<Image>("contest_info");
        _progress = GetChild<Image>("contest");
        _season = GetChild<Text>("txt_season");
        _time = GetChild<Text>("txt_season_time");
        // Both images share one click handler, so a tap behaves the same in either display mode.
        _info.GetComponent<BtnComponentForDragAndDrop>().OnClickAction = OnClickButton;
        _progress.GetComponent<BtnComponentForDragAndDrop>().OnClickAction = OnClickButton;

        if (theGame.TheGame.GetComponent<RatingManager>() != null)
        {
            _currentSeasons = theGame.TheGame.GetComponent<RatingManager>().CurrentSeason;
        }
        if (DataStorage.Seasons != null && DataStorage.User != null)
        {
            _dbSeason = DataStorage.Seasons.seasons.FirstOrDefault(x => x.season == _currentSeasons);
        }

        if (_dbSeason != null && _dbSeason.finishTime < Helper.TimeStamp)
        {
            Visible = false;
        }
    }

    void OnClickButton()
    {
        // A non-null ValidTouch restricts taps: the screen opens only when it contains
        // "doctor_li", and FarmContext is told that this touch was used.
        if (ScreenManager.ValidTouch != null)
        {
            if (ScreenManager.ValidTouch.IndexOf("doctor_li") == -1)
            {
                return;
            }
            else
            {
                FarmContext.OnValidTouchTouched("doctor_li");
            }
        }
        ScreenManager.CurManager.SwitchScreen("rating  1");
    }

    void Update()
    {
        var main = Camera.main;
        if (main == null)
            return;
        
        if (Tutorial.Instance != null && Tutorial.Instance.IsMainTutorial)
        {
            Visible = false;
        }

        var point = main.WorldToViewportPoint(_self.position);
        // The info image shows when the badge's viewport point lies outside x 0.22 to 0.78 or y
        // 0.1 to 0.8. For example, a point at (0.5, 0.5) shows the progress image and (0.9, 0.5)
        // shows the info image; exactly one of the two is active.
        _info.gameObject.SetActive(point.x < 0.22f || point.x > 0.78f || point.y < 0.1f || point.y > 0.8f);
        _progress.gameObject.SetActive(!_info.gameObject.activeSelf);

        if (_dbSeason != null)
        {
            // Before the season starts, the countdown runs to startTime; after that, it runs to
            // finishTime.
            if (_dbSeason.startTime > Helper.TimeStamp)
            {
                _season.text = string.Format(Lang.Get("i_season_start"), _currentSeasons);
                _time.text = (_dbSeason.startTime - Helper.TimeStamp).GetReadableDeltaTime();      
            }
            else
            {
                _season.text = string.Format(Lang.Get("i_season"), _currentSeasons);
                _time.text = (_dbSeason.finishTime - Helper.TimeStamp).GetReadableDeltaTime();
            }
            
            // The ending season is dropped and the badge hidden after its last update; the lookup
            // below skips ended seasons.
            if (_dbSeason.finishTime < Helper.TimeStamp)
            {
                _dbSeason = null;
                Visible = false;
            }
        }
        else if (DataStorage.Seasons != null && DataStorage.User != null)
        {
            _dbSeason = DataStorage.Seasons.seasons.FirstOrDefault(x => x.season == _currentSeasons && x.finishTime >= Helper.TimeStamp);
        }
    }
}
