/*
 * Lets the player pick a profile icon and change their name. The icon grid is built once from
 * DataStorage.PlayerIcons. Tapping an unlocked icon selects it; a locked one is bought through
 * NotEnoughWnd if the level requirement is met. Renaming opens an input field: the first naming is
 * free, and later ones cost RenameCost, paid when the new name is confirmed. RefreshUserData
 * redraws the portrait, name, icon states and input view after each change and asks RatingManager
 * to update.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using utils;

internal class PlayerIconWnd : GuiScreen
{
    public PlayerIconItem PlayerIconItemPref;
    public Image PlayerIcon;

    public GameObject RootInputField;
    public GameObject RootNameUserAndButton;
    public GameObject RootCostRename;
    public InputField NameInputField;
    public Text TextCostRename;
    public Text TextName;

    public BtnComponent ButtonCompleteRename;
    public BtnComponent ButtonRename;
    public BtnComponent ButtonOk;

    public Text IdText;
    public Text VersionText;

    private bool _closeWindow;
    private DbPlayerIcon _dbPlayerIcon;

    private string _renameName;

    private System.Collections.Generic.List<PlayerIconItem> _playerIconItems = new System.Collections.Generic.List<PlayerIconItem>();

    protected override void OnStart()
    {
        base.OnStart();

        // Changes are saved to storage when OK is pressed.
        ButtonOk.OnClickAction = () =>
        {
            DataStorage.User.SaveGame(false);
            Manager.MoveScreenBack(string.Empty);
        };

        ButtonRename.OnClickAction = () =>
        {
            // An empty name means this is the first naming, which skips the price check. Later
            // renames check RenameCost first, and NotEnoughWnd calls BuyRename after a successful
            // purchase.
            if (string.IsNullOrEmpty(DataStorage.User.UserName))
            {
                BuyRename();
            }
            else
            {
                if (!NotEnoughWnd.ShowForPrice(DataStorage.Constants.RenameCost.GetDbRes(), BuyRename, OnHideWindow))
                {
                    BuyRename();
                }
            }
        };

        ButtonCompleteRename.OnClickAction = () =>
        {
            // Names need at least two characters; shorter input is ignored and the field stays
            // open. The cost is paid here, at confirmation, and only when a name already existed.
            if (NameInputField.text.Length > 1)
            {
                if (!string.IsNullOrEmpty(DataStorage.User.UserName))
                {
                    DataStorage.User.PayRes(DataStorage.Constants.RenameCost.GetDbRes());
                }
                DataStorage.User.UserName = NameInputField.text;
                RefreshUserData();
            }
        };

        IdText.text = "id: " + DataStorage.User.UserId;
        VersionText.text = "Version: " + CurrentBundleVersion.Version;
    }

    public override void OnShow()
    {
        base.OnShow();

        // Items are created on the first show only; later shows reuse them.
        if (_playerIconItems.Count <= 0)
        {
            foreach (var playerIcon in DataStorage.PlayerIcons)
            {
                CreateNewItem(playerIcon.Value);
            }
        }

        TextName.gameObject.SetActive(true);

        RefreshUserData();
    }

    protected override void OnBtnClick(string btn, ClickAction action)
    {
        if (btn == "btn_close")
        {
            _closeWindow = true;
            Manager.MoveScreenBack(string.Empty);
        }
        else
        {
            base.OnBtnClick(btn, action);
        }
    }

    private void CreateNewItem(DbPlayerIcon playerIcon)
    {
        GameObject go = Helper.Clone(PlayerIconItemPref.gameObject);
        PlayerIconItem script = go.GetComponent<PlayerIconItem>();
        go.GetComponent<BtnComponent>().OnClickActionGameObject = OnClickIcon;
        // Taps on the coin and diamond price buttons are forwarded to the parent item, so they act
        // like a tap on the icon itself.
        script.CoinRoot.GetComponent<BtnComponent>().OnClickActionGameObject = OnClickIconButton;
        script.DiamondRoot.GetComponent<BtnComponent>().OnClickActionGameObject = OnClickIconButton;

        script.gameObject.SetActive(true);
        script.Init(playerIcon);
        _playerIconItems.Add(script);
    }

    private void OnClickIconButton(GameObject go)
    {
        PlayerIconItem item = go.GetComponentInParent<PlayerIconItem>();
        OnClickIcon(item.gameObject);
    }

    private void OnClickIcon(GameObject go)
    {
        _dbPlayerIcon = go.GetComponent<PlayerIconItem>().GetDbPlayerIcon();

        if (DataStorage.User.IsUnlockIcon(_dbPlayerIcon.Id))
        {
            DataStorage.User.IconId = _dbPlayerIcon.Id;
            RefreshUserData();
        }
        else
        {
            // A locked icon above the user's level does nothing.
            if (_dbPlayerIcon.Requirements.Level > DataStorage.User.Level)
            {
                return;
            }
            // If the price is affordable, BuyIcon runs at once. Otherwise NotEnoughWnd runs
            // BuyIcon after its purchase, or OnHideWindow when it sends the user to the bank.
            if (!NotEnoughWnd.ShowForPrice(_dbPlayerIcon.Price.GetDbRes(), BuyIcon, OnHideWindow))
            {
                BuyIcon();
            }
        }
    }

    /// <summary>
    /// Passed as the hide callback so this window deactivates when the bank opens.
    /// </summary>
    private void OnHideWindow()
    {
        Debug.Log("omfg1");
        gameObject.SetActive(false);
    }

    private void BuyIcon()
    {
        // Uses the icon stored by the last OnClickIcon, which must run first.
        DataStorage.User.UnlockIcon(_dbPlayerIcon.Id);
        DataStorage.User.IconId = _dbPlayerIcon.Id;
        DataStorage.User.PayRes(_dbPlayerIcon.Price.GetDbRes());
        RefreshUserData();
    }

    private void BuyRename()
    {
        RootInputField.SetActive(true);
        RootNameUserAndButton.SetActive(false);

        NameInputField.text = string.Empty;
        NameInputField.textComponent.text = Lang.Get("i_insert_name");
        NameInputField.ActivateInputField();
    }

    private void Update()
    {
    }

    private void RefreshUserData()
    {
        PlayerIcon.sprite = ResStorage.GetSprite(DataStorage.User.GetDbPlayerIcon(DataStorage.User.IconId).IconImage);

        // With no name yet, the rename cost is hidden because the first naming is free.
        if (string.IsNullOrEmpty(DataStorage.User.UserName))
        {
            RootCostRename.SetActive(false);
            TextName.text = Lang.Get("defaultName");
        }
        else
        {
            RootCostRename.SetActive(true);
            TextCostRename.text = DataStorage.Constants.RenameCost.CountValue.ToString();
            TextName.text = DataStorage.User.UserName;
        }

        DbPlayerIcon activeIcon = DataStorage.User.GetDbPlayerIcon(DataStorage.User.IconId);
        foreach (var playerIconItem in _playerIconItems)
        {
            // Each item is reset, then the level requirement is shown for locked icons and the
            // check mark for the active one.
            playerIconItem.HideAllElement();
            if (!DataStorage.User.IsUnlockIcon(playerIconItem.GetDbPlayerIcon().Id))
            {
                playerIconItem.ShowLevelRequirement();
            }

            if (playerIconItem.GetDbPlayerIcon().Id == activeIcon.Id)
            {
                playerIconItem.SetCheckMark();
            }
        }

        // Every refresh closes the input field and returns to the name view.
        NameInputField.text = string.Empty;
        NameInputField.textComponent.text = Lang.Get("i_insert_name");
        RootInputField.SetActive(false);
        RootNameUserAndButton.SetActive(true);

        if (theGame.TheGame.GetComponent<theGame.RatingManager>() != null)
        {
            theGame.TheGame.GetComponent<theGame.RatingManager>().UpdateImmediately();
        }
    }
}
