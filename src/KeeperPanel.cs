/*
 * Shows one keeper's card in a battle: name, level, element attack, first ability with its harvest
 * progress, vulnerability, and an animated stamina bar. Setup stores the keeper and draws
 * everything from it. Update, UpdateStamina and UpdateAbility all read _keeper, so they rely on
 * Setup having run first. ApplyDamage and IncAbility change the stored values after a one-second
 * delay. Update then eases the drawn stamina toward the new value each frame. Clicking the
 * background toggles the info popup, and the close button hides it.
 */
using theGame;
using UnityEngine;
using UnityEngine.UI;
using utils;
using System;
using System.Linq;
using System.Collections;

class KeeperPanel : ExtMonoBeh
{
    private TextWithFon _timer;
    private TextWithFon _name;
    private TextWithFon _vipName;
    private Text _level;
    private Image _icon;
    private Image _ability;

    private Text _petName;
    private Text _petDesc;
    private Text _petAttack;
    private Text _petDamage;
    private Image _petAttackIcon;
    private Text _petAbilityName;
    private Text _petAbilityDesc;
    private Text _petAbilityHarvestCount;
    private Image _petAbilityHarvestIcon;

    private Image _vulArrow;
    private Image _vulIcon;
    private Text _vulDesc;

    private Text _staminaVal;
    private Image _staminaBar;

    private GameObject _info;
    private GameObject _move;

    private UserKeeper _keeper;
    /// <summary>
    /// _curStamina is the target value after damage; _lastStamina is the value currently drawn,
    /// eased toward the target.
    /// </summary>
    private float _curStamina;
    private float _lastStamina;
    /// <summary>
    /// Count of harvests for the first ability, shown against that ability's HarvestCount.
    /// </summary>
    private int _curAbility;

    void Awake()
    {
        _timer = GetChild<TextWithFon>("timer");
        _name = GetChild<TextWithFon>("name");
        _vipName = GetChild<TextWithFon>("vip_name");
        _move = GetChild<Image>("move").gameObject;
        _level = GetChild<Text>("txt_level_pet");
        _icon = GetChild<Image>("icon_pet");
        _ability = GetChild<Image>("icon_ability");
        _info = GetChild<Animation>("fon_info").gameObject;
        _petName = GetChild<Text>("txt_name_pet");
        _petDesc = GetChild<Text>("txt_desc_pet");
        _petAttack = GetChild<Text>("txt_attack");
        _petDamage = GetChild<Text>("txt_attack_val");
        _petAttackIcon = GetChild<Image>("ico_attack");
        _petAbilityName = GetChild<Text>("txt_ability_name");
        _petAbilityDesc = GetChild<Text>("txt_desc_ability");
        _petAbilityHarvestCount = GetChild<Text>("txt_col");
        _petAbilityHarvestIcon = GetChild<Image>("ico_task");
        _vulArrow = GetChild<Image>("vulnerability");
        _vulIcon = GetChild<Image>("icon_vulnerability");
        _vulDesc = GetChild<Text>("txt_vulnerability");
        _staminaVal = GetChild<Text>("txt_hp");
        _staminaBar = GetChild<Image>("pb_hp");

        GetChild<Button>("bkg").onClick.AddListener(OnInfoClick);
        GetChild<Button>("btn_close").onClick.AddListener(OnCloseClick);
    }

    void OnInfoClick()
    {
        _info.SetActive(!_info.activeSelf);
    }

    void OnCloseClick()
    {
        _info.SetActive(false);
    }

    public void Setup(UserKeeper keeper)
    {
        _keeper = keeper;

        _name.Text = _keeper.Name;
        _vipName.Text = _keeper.Name;
        _timer.Visible = false;
        _vipName.Visible = false;
        _info.SetActive(false);

        _level.text = Lang.Get("i_keeper_lvl", _keeper.LevelData.Level);

        _icon.sprite = ResStorage.GetSprite(_keeper.Model.Graphics);
        _ability.sprite = ResStorage.GetSprite(_keeper.Model.Abilities[0].Icon);

        _petName.text = Lang.Get(_keeper.Model.Name);
        _petDesc.text = Lang.Get(_keeper.Model.Desc);
        _petAttack.text = Lang.Get(_keeper.Model.Element.DamageName);
        // Below 10 the damage shows one decimal (7.46 gives "7.5"); from 10 up it is rounded to a
        // whole number (12.6 gives "13").
        _petDamage.text = (_keeper.LevelData.Damage < 10f) ? _keeper.LevelData.Damage.ToString("0.0") : Mathf.RoundToInt(_keeper.LevelData.Damage).ToString();
        _petDamage.color = _keeper.Model.Element.Color;
        _petAttack.color = _petDamage.color;
        _petAttackIcon.sprite = ResStorage.GetSprite(_keeper.Model.Element.Icon);
        _petAttackIcon.color = _keeper.Model.Element.Color;

        _petAbilityName.text = Lang.Get(_keeper.Model.Abilities[0].Name);
        // The description key is the ability type's text plus "_desc".
        _petAbilityDesc.text = Lang.Get(_keeper.Model.Abilities[0].Type + "_desc");

        // The harvest icon is picked from the storage element sprites by the harvest type's
        // integer value.
        _petAbilityHarvestIcon.sprite = M3Storage.Storage.Elements[(int)_keeper.Model.Abilities[0].HarvestType];

        // Both values start at full stamina, so the bar opens full with no easing.
        _curStamina = _keeper.LevelData.Stamina;
        _lastStamina = _curStamina;
        UpdateStamina();

        _curAbility = 0;
        UpdateAbility();
    }

    /// <summary>
    /// The marker shows only when the enemy's element is more effective against this keeper than
    /// this keeper's element is against the enemy. For example, 1.5 against 1.0 shows it. If either
    /// effectiveness entry is missing, the marker is hidden.
    /// </summary>
    public void SetupVulnerability(UserKeeper enemy)
    {
        DbEffectiveness myLowEff = enemy.Model.Element.Effectiveness.FirstOrDefault(x => x.Element == _keeper.Model.Element.Id);
        DbEffectiveness enLowEff = _keeper.Model.Element.Effectiveness.FirstOrDefault(x => x.Element == enemy.Model.Element.Id);
        if (myLowEff != null && enLowEff != null && myLowEff.Efficiency > enLowEff.Efficiency)
        {
            _vulArrow.gameObject.SetActive(true);
            _vulDesc.text = Lang.Get(_keeper.Model.Element.Vulnerability);
            var element = enemy.Model.Element;
            _vulArrow.color = element.Color;
            _vulIcon.sprite = ResStorage.GetSprite(element.Icon);
        }
        else
            _vulArrow.gameObject.SetActive(false);
    }

    public void ShowMove(bool val)
    {
        _move.SetActive(val);
    }

    private void UpdateStamina()
    {
        // Fill is the drawn stamina over the maximum; 50 of 200 gives 0.25.
        _staminaBar.fillAmount = _lastStamina / _keeper.LevelData.Stamina;
        _staminaVal.text = Mathf.RoundToInt(_lastStamina) + "/" + Mathf.RoundToInt(_keeper.LevelData.Stamina);
    }

    private void UpdateAbility()
    {
        _petAbilityHarvestCount.text = _curAbility + "/" + _keeper.Model.Abilities[0].HarvestCount;
    }

    public UserKeeper Keeper
    {
        get { return _keeper; }
    }

    void Update()
    {
        // A gap that rounds below 2 (under about 1.5) snaps straight to the target. Otherwise Lerp
        // with factor 5*deltaTime closes about 8% of the gap per frame at 60 fps.
        var delta = Mathf.Abs(_lastStamina - _curStamina);
        if (Mathf.RoundToInt(delta) < 2)
            _lastStamina = _curStamina;
        _lastStamina = Mathf.Lerp(_lastStamina, _curStamina, 5 * Time.deltaTime);
        var val = _lastStamina / _keeper.LevelData.Stamina;
        // Redraws only when the bar's fill differs from the eased fraction by more than the 1e-3
        // tolerance.
        if (!_staminaBar.fillAmount.IsEqual(val, 1e-3f))
            UpdateStamina();
    }

    /// <summary>
    /// PveNode.OnPreCollect returns this transform as the destination when damage lands on this
    /// keeper.
    /// </summary>
    public Transform GetStaminaPlace()
    {
        return _staminaBar.transform;
    }

    public Transform GetAbilityPlace()
    {
        return _ability.transform;
    }

    /// <summary>
    /// Damage is the enemy's level damage times the effectiveness of the enemy's element against
    /// this keeper's element; 20 with 1.5 gives 30. With no matching entry, the damage is not
    /// scaled.
    /// </summary>
    public void ApplyDamage(UserKeeper enemy)
    {
        float dmg = enemy.LevelData.Damage;
        DbEffectiveness eff = enemy.Model.Element.Effectiveness.FirstOrDefault(x => x.Element == _keeper.Model.Element.Id);
        if (eff != null) dmg *= eff.Efficiency;
        StartCoroutine(DoDamage(dmg));
    }

    /// <summary>
    /// After a one-second delay, lowers the target stamina and clamps it at zero. Update then
    /// animates the bar down.
    /// </summary>
    private IEnumerator DoDamage(float dmg)
    {
        yield return new WaitForSeconds(1f);
        _curStamina -= dmg;
        if (_curStamina < 0f) _curStamina = 0f;
    }

    public void IncAbility()
    {
        StartCoroutine(DoIncAbility());
    }

    /// <summary>
    /// There is no cap here, so the count can go past HarvestCount.
    /// </summary>
    private IEnumerator DoIncAbility()
    {
        yield return new WaitForSeconds(1f);
        _curAbility++;
        UpdateAbility();
    }
}
