/*
 * Rating board with tabs: an all-time table, a season table and a rewards panel for the previous
 * season. OnShow pulls both tables and the current and previous season numbers from the rating
 * manager. CheckPreviousSeason may swap in last season's table when no season is running, and it
 * decides whether the rewards tab may show; then the tab chosen by the show parameter opens.
 * SetTab hides everything and rebuilds either the pooled table rows or the reward panel. Reward
 * lookups by position use the previous season's reward ranges.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using theGame;
using UnityEngine;
using UnityEngine.UI;
using CmdNet;

internal class RatingBoardWnd : GuiScreen
{
    [UnityEngine.SerializeField] private Text _windowTitle;

    [Header("UI")]
    [SerializeField] private RatingWindowTabs[] _ratingTabs;
    [SerializeField] private BtnComponent[] _tabButtons;
    [SerializeField] private Text _season0;
    [SerializeField] private Text _season1;
    public GameObject       TabsRoot;
    public ScrollRect       Scroler;
    public GameObject       ScrollerRoot;
    private RatingTableItem _playerItem;
    private readonly List<RatingTableItem> _pool = new List<RatingTableItem>();
    private readonly List<RatingTableItem> _seasonPool = new List<RatingTableItem>();
    private RatingTableItem _tableItem;
    private GridLayoutGroup _grid;
    private ScrollRect _scroller;

    private Image _picHide;
    /// <summary>
    /// Index of the open tab: 0 the all-time table, 1 the season table, 2 or more the rewards
    /// panel.
    /// </summary>
    private int _mode;

    private CmdNet.jmRatingTableModel _ratings;
    private CmdNet.jmRatingTableModel _seasonRatingTableModel;
    /// <summary>
    /// Season whose number is printed and whose prizes OnClickPrizeButton lists; it is the current
    /// season unless CheckPreviousSeason swaps in the previous one.
    /// </summary>
    private int _seasonNumber;
    /// <summary>
    /// Set by CheckPreviousSeason; when false, CheckTabs deactivates the rewards tab.
    /// </summary>
    private bool _showWindow;
    private CmdNet.jmRatingTableModel _curRatingTableModel;
    private List<RatingTableItem> _curPool;
    private bool _isNowCreateUser;
    private int _indexCreateUser;

    public RatingWindowsReward RatingWindowsReward;
    public RatingWindowsRewardsText RatingWindowsRewardsText;
    public RatingWindowInfoPrize RatingWindowInfoPrize;

    protected override void OnStart()
    {
        base.OnStart();
        _playerItem = GetChild<RatingTableItem>("item_player_season");
        _tableItem = GetChild<RatingTableItem>("item_season");
        _grid = GetChild<GridLayoutGroup>("content");
        _scroller = GetChild<ScrollRect>("scroller");
        _picHide = GetChild<Image>("pic_hidden");

        foreach (var button in _tabButtons)
            button.OnClickActionGameObject = OnClickActionGameObject;

        _ratingTabs[0].SetActiveTab(true);

    }

    /// <summary>
    /// Season numbers copied from the rating manager on each show; they stay -1 until the first
    /// show.
    /// </summary>
    private int _curSeasons = -1;
    private int _prevSeasons = -1;
    private void OnClickActionGameObject(GameObject go)
    {
        // The clicked tab button's GameObject name, run through Parse with -1, is used as the tab
        // index.
        var param = go.name.Parse(-1);
        SetTab(param);
    }

    void CheckTabs()
    {
        if (!_showWindow && _ratingTabs[2] != null)
        {
            _ratingTabs[2].SetActiveTab(false);
        }
    }

    public override void OnShow()
    {
        base.OnShow();

        // When offline, it opens the lost-connection window and leaves the screen before any
        // rating data is read.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            LostConnectionWnd.CreateWindow(gameObject.transform.parent, "i_lost_conection");
            ScreenManager.CurManager.SwitchScreen("_back_");
            return;
        }

        if (theGame.TheGame.GetComponent<RatingManager>() == null)
            return;

        _ratings = theGame.TheGame.GetComponent<RatingManager>().GetRating();
        _seasonRatingTableModel = theGame.TheGame.GetComponent<RatingManager>().GetCurrentSeasonRatingTable();
        _curSeasons = theGame.TheGame.GetComponent<RatingManager>().CurrentSeason;
        _prevSeasons = theGame.TheGame.GetComponent<RatingManager>().PreviousSeason;
        _seasonNumber = _curSeasons;
        _windowTitle.text = utils.Lang.Get("i_best_player");

        // This must run before SetTab, because it may replace the season table and number that the
        // season tab and title use, and it sets the flag that CheckTabs reads.
        CheckPreviousSeason();

        // The template row stays hidden, and only the pooled copies are shown.
        _tableItem.Visible = false;
        SetTab(ShowParam);

        if (_season0 != null)
            _season0.text = string.Format(utils.Lang.Get("i_season"), _seasonNumber);

        if (_season1 != null)
            _season1.text = _season0.text;
       
        CheckTabs();
	}

    void CheckPreviousSeason()
    {
        var prevTableModel = theGame.TheGame.GetComponent<RatingManager>().GetPreviousSeasonRatingTable();
        // With no previous-season table the method returns early, and _showWindow keeps its
        // earlier value.
        if (prevTableModel == null)
            return;
        // Outside the current season's time window, the season tab shows last season's table and
        // number instead.
        if (!IsSeasonsRun())
        {
            _seasonRatingTableModel = prevTableModel;
            _seasonNumber = _prevSeasons;
        }

        _showWindow = false;
        var isWinerSeason =
        theGame.TheGame.GetComponent<RatingManager>().IsWinerSeason(_prevSeasons,
           prevTableModel.currentGamer.userPosition);
        // A previous-season winner sees the rewards tab only when the server table flags that they
        // should be notified; others see it when the stored view counter is above zero.
        if (isWinerSeason)
        {
            _showWindow = prevTableModel.currentGamer.shouldNotifyWinner;
        }
        else
        {
            _showWindow = DataStorage.User.UserReputationRating.CurrentViewSeasonsWindow > 0;
        }
    }

    private void SetTab(int mode)
    {
        _mode = mode;
        // Only the tab whose index equals mode stays visible; null entries are skipped.
        for (var i = 0; i < _ratingTabs.Length; i++)
        {
            if (_ratingTabs[i] != null)
                _ratingTabs[i].Visible = (i == _mode);
        }

        // Tabs from index 2 upward show the reward panel instead of a table.
        if (_mode >= 2)
        {
            HideAllItems();
            ShowWindowRewards();
            return;
        }

        HideAllItems();
        UpdateTable();
    }
    
    private void UpdateTable()
    {
        ScrollerRoot.SetActive(true);
        var ratingTableModel = _mode == 1 ? _seasonRatingTableModel : _ratings;
        // Resizing to zero first empties the pool before it is sized to the chosen table's row
        // count.
        Helper.ResizePool(_pool, _tableItem, 0);
        _playerItem.Visible = false;
        var isSeasons = _mode == 1;

        var pool = _pool;
        _curRatingTableModel = _mode == 1 ? _seasonRatingTableModel : _ratings;
        _curPool = pool;

        if (ratingTableModel != null)
        {
            Helper.ResizePool(pool, _tableItem, ratingTableModel.gamers.Count);
            for (var i = 0; i < ratingTableModel.gamers.Count; i++)
            {
                var item = ratingTableModel.gamers[i];
                // Rows are numbered from 1, and each row's small prize icon comes from the
                // previous season's reward range for that position.
                var position = i + 1;
                var reward = GetReward(position);
                var nameReward = reward != null ? reward.smallicon : string.Empty;
                pool[i].Init(position, item, isSeasons, nameReward);
                pool[i].OnActionClickPositionRating = OnClickPrizeButton;
                pool[i].ShowItem(false);
            }

            // The pinned player row uses local profile data, with the rating and position taken
            // from the table's currentGamer entry.
            var player = new jmGamerModel
            {
                icon = DataStorage.User.IconId,
                level = DataStorage.User.Level,
                name = DataStorage.User.UserName,
                rating = ratingTableModel.currentGamer.rating
            };

            // Row index used to scroll to the player's own row, found by the user's id.
            var index = ratingTableModel.gamers.FindIndex(x => x.userId == DataStorage.User.UserId);
            // FindIndex gives -1 when the player is not listed, which leaves the scroll at the
            // top.
            StartCoroutine(ShowItem(index, ratingTableModel.gamers.Count));
            _picHide.gameObject.SetActive(true);
            _playerItem.Visible = true;
            var playerReward = GetReward(ratingTableModel.currentGamer.userPosition);
            _playerItem.Init(ratingTableModel.currentGamer.userPosition, player, isSeasons,
                playerReward != null ? playerReward.smallicon : string.Empty);

            ScrollerRoot.GetComponent<HideListItemComponent>().Init();
        }
    }

    void Update()
    {

    }

    private void OnClickPrizeButton(int positionRating)
    {
        int playerPosition = positionRating;
        // Looks up the displayed season's rewards and takes the first range whose inclusive bounds
        // hold the clicked position; with no such season or range, no info panel is refreshed.
        var season = DataStorage.Seasons.seasons.FirstOrDefault(x => x.season == _seasonNumber);
        if (season != null)
        {
            DbSeasonReward prize = null;
            for (var i = 0; i < season.rewards.Count; i++)
            {
                var rewardWithPosition = season.rewards[i];
                if (playerPosition >= rewardWithPosition.playerPositionMin &&
                    playerPosition <= rewardWithPosition.playerPositionMax)
                {
                    prize = rewardWithPosition;
                    break;
                }
            }

            if (prize == null)
                return;

            var nameLangPrize = utils.Lang.Get(prize.localizationName);
            var descrLangPrize = utils.Lang.Get(prize.localizationDescr);
            var imagePrize = prize.icon;
            var minRatingPrize = prize.playerPositionMin;
            var maxRatingPrize = prize.playerPositionMax;

            RatingWindowInfoPrize.Refresh(nameLangPrize, descrLangPrize, imagePrize, minRatingPrize, maxRatingPrize);
        }
    }

    private void HideAllItems()
    {
        // Called before every tab switch, so that only the view the new tab builds is visible.
        ScrollerRoot.SetActive(false);
        _picHide.gameObject.SetActive(false);
        _playerItem.Visible = false;
        RatingWindowsReward.gameObject.SetActive(false);
        RatingWindowsRewardsText.gameObject.SetActive(false);
    }

    private void ShowWindowRewards()
    {
        // The rewards panel reports the previous season: the user's final position there picks the
        // prize.
        var prevTableModel = theGame.TheGame.GetComponent<RatingManager>().GetPreviousSeasonRatingTable();
        if (prevTableModel == null)
            return;
        var userPosition = prevTableModel.currentGamer.userPosition;
        var reward = GetReward(userPosition);

        // When no prize range covers the position, a text panel with the position is shown
        // instead. Either panel appears only when a season table is loaded.
        if (reward == null)
        {
            if (_seasonRatingTableModel != null)
            {
            // не получен приз
            RatingWindowsRewardsText.Init(userPosition);
            RatingWindowsRewardsText.gameObject.SetActive(true);
            }
        }
        else
        {
            if (_seasonRatingTableModel != null)
            {
                RatingWindowsReward.Refresh(reward.localizationName, userPosition, reward.icon);
                RatingWindowsReward.gameObject.SetActive(true);
            }
        }
	}
    
    private IEnumerator ShowItem(int idx, int count)
    {
        const float posShowItem = 0.1f;
        // Waits 0.1 seconds before reading the grid and viewport sizes.
        yield return new WaitForSeconds(posShowItem);

        var hItem = _grid.cellSize.y + _grid.spacing.y;
        var rect = _grid.transform.parent.GetComponent<RectTransform>();
        // centerIdx is the number of rows that fit in half the viewport. For example, rows 100
        // high with no spacing in a 500-high viewport give 2.5.
        var centerIdx = rect.rect.height * 0.5f / hItem;
        var pos = 1.0f;
        if (idx > centerIdx)
        {
            // Maps the row to a normalized scroll value where 1 is the top. With centerIdx 2.5,
            // row 10 of 20 gives 1 - 8/15 ≈ 0.47. Rows at or above centerIdx keep 1, including -1
            // for a missing player, and results below zero clamp to the bottom.
            pos = 1.0f - (idx - centerIdx + 0.5f) / (count - centerIdx * 2);
            if (pos < 0)
                pos = 0;
        }

        _scroller.verticalNormalizedPosition = pos;
    }

    protected override void OnBtnClick(string btn, ClickAction action)
    {
        base.OnBtnClick(btn, action);
    }

    private void OnPromoCodeChanged(string val)
    {
        GetNode("promo").SetActive(false);
    }

    private DbSeasonReward GetReward(int position)
    {
        // Ranges come from the previous season, and the first entry whose inclusive min–max holds
        // the position wins. For example, ranges 1–1 and 2–10 give the second one for position 5.
        // It returns null when the season or a matching range is missing.
        var season = DataStorage.Seasons.seasons.FirstOrDefault(x => x.season == _prevSeasons);
        if (season != null)
        {
            for (var i = 0; i < season.rewards.Count; i++)
            {
                var rewardWithPosition = season.rewards[i];
                if (position >= rewardWithPosition.playerPositionMin &&
                    position <= rewardWithPosition.playerPositionMax)
                {
                    return rewardWithPosition;
                }
            }
        }

        return null;
    }

    private bool IsSeasonsRun()
    {
        var season = DataStorage.Seasons.seasons.FirstOrDefault(x => x.season == _curSeasons);
        // A season is running when the current time lies strictly between its start and finish; a
        // missing season counts as not running.
        if (season != null && season.startTime < Helper.TimeStamp && Helper.TimeStamp < season.finishTime)
            return true;

        return false;
    }

    /// <summary>
    /// True when the season table's player position falls in any reward range of the displayed
    /// season; false when there is no table or no such season.
    /// </summary>
    private bool OpportunityObtainRewardForSeasons()
    {
        if (_seasonRatingTableModel == null)
            return false;

        var seasonLogoRewardId = string.Empty;
        var playerPosition = _seasonRatingTableModel.currentGamer.userPosition;
        var season = DataStorage.Seasons.seasons.FirstOrDefault(x => x.season == _seasonNumber);
        if (season != null)
        {
            for (var i = 0; i < season.rewards.Count; i++)
            {
                var rewardWithPosition = season.rewards[i];
                if (playerPosition >= rewardWithPosition.playerPositionMin &&
                    playerPosition <= rewardWithPosition.playerPositionMax)
                {
                    return true;
                }
            }
        }

        return false;
    }
}
