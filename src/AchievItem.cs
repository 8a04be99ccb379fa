/*
 * Binds one achievement record to a row of UI widgets. Awake caches the child widgets by name and
 * hooks up the reward button. Setup must be called afterwards to fill the texts, the three stars,
 * the progress bar and the reward button from the achievement's three states. UpdateInformation
 * registers the icon and the reward button image with the effect manager. A reward click is passed
 * to OnReward along with the row itself, so the owner decides what claiming does.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using theGame;
 
class AchievItem : ExtMonoBeh
{
    private Text _name;
    private Text _desc;
    private Image _icon;
    private Image _star0;
    private Image _star1;
    private Image _star2;
    private Image _progres;
    private Image _progresBar;
    private Text _progresVal;

    private ButtonAnims _btnReward;
    private Image _btnImageReward;
    private Text _rewardVal;

    private UserAchiev _achiev;

    public UnityAction<AchievItem> OnReward;

	/// Use this for initialization
    private void Awake()
    {
        _name = this.GetChild<Text>("txt_achiv_name");
        _desc = this.GetChild<Text>("txt_achiv_desc");
        _progresVal = this.GetChild<Text>("txt_val_progress");
        _rewardVal = this.GetChild<Text>("txt_achiv_reward");

        _icon = this.GetChild<Image>("icon");
        _star0 = this.GetChild<Image>("bronze");
        _star1 = this.GetChild<Image>("silver");
        _star2 = this.GetChild<Image>("gold");
        _progresBar = this.GetChild<Image>("pb_progress");
        _progres = this.GetChild<Image>("progress");
        _btnReward = this.GetChild<ButtonAnims>("btn_reward");
        _btnImageReward = this.GetChild<Image>("real");
        _btnReward.onClick.AddListener(OnRewardClick);
    }

    private void OnRewardClick()
    {
        // OnReward is invoked without a null check, so the owner must assign it before the button
        // can be clicked.
        OnReward(this);
    }
	
    public void Setup(UserAchiev achiev)
    {
        _achiev = achiev;
        _name.text = utils.Lang.Get(_achiev.Model.Localized.Name);

        _icon.sprite = ResStorage.GetSprite(_achiev.Model.Graphics.Icon);
        // Each star lights when progress reaches that state's counter, and the silver and gold
        // stars also need the previous tier to be rewarded. For example, with counters 10/50/100,
        // progress 60 and Rewarded[0] false, only the bronze star shows.
        _star0.enabled = _achiev.Progress >= _achiev.Model.States[0].Counter;
        _star1.enabled = _achiev.Progress >= _achiev.Model.States[1].Counter && _achiev.Rewarded[0];
        _star2.enabled = _achiev.Progress >= _achiev.Model.States[2].Counter && _achiev.Rewarded[1];

        // The button appears when any lit star is still unclaimed. The progress widget is hidden
        // while a claim is pending and once the last tier has been rewarded.
        _btnReward.Visible = _star0.enabled && !_achiev.Rewarded[0] ||
            _star1.enabled && !_achiev.Rewarded[1] ||
            _star2.enabled && !_achiev.Rewarded[2];
        _progres.gameObject.SetActive(!_btnReward.Visible && !_achiev.Rewarded[2]);

        _progresBar.fillAmount = _achiev.NormalizedProgress;

        // The current target is the first unrewarded state. Once all three are rewarded, the
        // display falls back to the last state.
        int count, reward;
        if (!_achiev.Rewarded[0])
        {
            count = _achiev.Model.States[0].Counter;
            reward = _achiev.Model.States[0].Reward.GetValFor("diamond");
        }
        else if (!_achiev.Rewarded[1])
        {
            count = _achiev.Model.States[1].Counter;
            reward = _achiev.Model.States[1].Reward.GetValFor("diamond");
        }
        else
        {
            count = _achiev.Model.States[2].Counter;
            reward = _achiev.Model.States[2].Reward.GetValFor("diamond");
        }

        // Progress is clamped to the target, so progress 60 against a counter of 10 shows "10/10"
        // rather than "60/10".
        _progresVal.text = Mathf.Min(_achiev.Progress, count) + "/" + count;
        _desc.text = utils.Lang.Get(_achiev.Model.Localized.Desc, count);

        _rewardVal.text = "+" + reward;
    }

    public UserAchiev Achiev { get { return _achiev; } }

	// Update is called once per frame
	void Update () {
	
	}
    public void UpdateInformation()
    {
        theGame.GameElementInformation info = new theGame.GameElementInformation();
        info.ImagePtr = _icon;
        theGame.TheGame.GetComponent<theGame.ManagerGameElementsForEffect>().Add(_achiev.Model.Graphics.Icon, info);

        info = new theGame.GameElementInformation();
        info.ImagePtr = _btnImageReward;
        // The reward button image is registered under the icon name plus "_crystal", so the two
        // entries get distinct keys.
        theGame.TheGame.GetComponent<theGame.ManagerGameElementsForEffect>().Add(_achiev.Model.Graphics.Icon + "_crystal", info);
    }
}
