using Gui;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// One row of the rating table: place, icon, name, level and rating of a gamer, and on the season
/// tab the icon of the prize that place wins. Tapping the prize icon reports the row's place.
/// </summary>
internal class RatingTableItem : ExtMonoBeh, HideListItemInterface
{
    [SerializeField] private GameObject _view;
    [SerializeField] private Text _position;
    [SerializeField] private Image _icon;
    [SerializeField] private Text _name;
    [SerializeField] private Text _level;
    [SerializeField] private Text _rating;
    [SerializeField] private Image _reward;
    [SerializeField] private BtnComponent _rewardButton;

    /// <summary>
    /// Called with the row's place when its prize icon is tapped.
    /// </summary>
    public UnityAction<int> OnActionClickPositionRating;

    private int _positionRating;

    private void Awake()
    {
        _rewardButton.OnClickAction = OnClickReward;
    }

    /// <summary>
    /// Fills the row; the prize icon shows only on the season tab and only when the place wins a
    /// prize (rewardIcon is not empty).
    /// </summary>
    public void Init(int position, CmdNet.jmGamerModel gamer, bool isSeasons, string rewardIcon)
    {
        _positionRating = position;
        _position.text = position.ToString();
        _icon.sprite = ResStorage.GetSprite(DataStorage.User.GetDbPlayerIcon(gamer.icon).IconImage);
        _name.text = string.IsNullOrEmpty(gamer.name) ? utils.Lang.Get("defaultName") : gamer.name;
        _level.text = gamer.level.ToString();
        _rating.text = gamer.rating.ToString();

        var hasReward = isSeasons && !string.IsNullOrEmpty(rewardIcon);
        _reward.gameObject.SetActive(hasReward);
        if (hasReward)
        {
            _reward.sprite = ResStorage.GetSprite(rewardIcon);
        }
    }

    /// <summary>
    /// The row's position inside the list's content, which HideListItemComponent compares with
    /// the visible band.
    /// </summary>
    public Vector3 GetPosition()
    {
        return transform.localPosition;
    }

    /// <summary>
    /// Shows or hides the row's visuals while the row itself keeps its place in the list.
    /// </summary>
    public void ShowItem(bool show)
    {
        _view.SetActive(show);
    }

    private void OnClickReward()
    {
        if (OnActionClickPositionRating != null)
        {
            OnActionClickPositionRating(_positionRating);
        }
    }
}
