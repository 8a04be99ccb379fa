using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One icon on the profile screen: its picture, a check mark when it is the chosen icon and, while
/// it is locked, either the level it needs or its price in coins or diamonds. CoinRoot and
/// DiamondRoot carry the price buttons (BtnComponent).
/// </summary>
internal class PlayerIconItem : ExtMonoBeh
{
    public GameObject CoinRoot;
    public GameObject DiamondRoot;

    [SerializeField] private Image _icon;
    [SerializeField] private Text _coinPrice;
    [SerializeField] private Text _diamondPrice;
    [SerializeField] private GameObject _levelRoot;
    [SerializeField] private Text _levelText;
    [SerializeField] private GameObject _checkMark;

    private DbPlayerIcon _dbPlayerIcon;

    public void Init(DbPlayerIcon playerIcon)
    {
        _dbPlayerIcon = playerIcon;
        _icon.sprite = ResStorage.GetSprite(playerIcon.IconImage);
        _levelText.text = playerIcon.Requirements.Level.ToString();
        if (playerIcon.Price != null)
        {
            _coinPrice.text = playerIcon.Price.CountValue.ToString();
            _diamondPrice.text = playerIcon.Price.CountValue.ToString();
        }
        HideAllElement();
    }

    public DbPlayerIcon GetDbPlayerIcon()
    {
        return _dbPlayerIcon;
    }

    public void HideAllElement()
    {
        CoinRoot.SetActive(false);
        DiamondRoot.SetActive(false);
        _levelRoot.SetActive(false);
        _checkMark.SetActive(false);
    }

    /// <summary>
    /// For a locked icon: the level it needs while the player is below that level, otherwise its
    /// price (coins for a "gold" price, diamonds for a "diamond" price).
    /// </summary>
    public void ShowLevelRequirement()
    {
        if (_dbPlayerIcon.Requirements.Level > DataStorage.User.Level)
        {
            _levelRoot.SetActive(true);
            return;
        }

        if (_dbPlayerIcon.Price != null)
        {
            CoinRoot.SetActive(_dbPlayerIcon.Price.TypeValue == "gold");
            DiamondRoot.SetActive(_dbPlayerIcon.Price.TypeValue == "diamond");
        }
    }

    public void SetCheckMark()
    {
        _checkMark.SetActive(true);
    }
}
