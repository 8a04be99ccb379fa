/*
 * Runs turn order for a player-versus-bot match-3 battle on a StoneField. Setup fills both keeper
 * panels, cross-links their vulnerability, and starts on the player's turn. OnMove arms a 0.5
 * second wait. Update counts that wait down only while the field is static, then passes the turn
 * or grants an extra move, and starts the bot coroutine when the turn goes to the enemy.
 * OnPreCollect sends matched stones to damage or ability progress for whichever side is moving.
 */
using UnityEngine;
using System.Collections;
using utils;
using System.Collections.Generic;
using System.Linq;

class PveNode : ExtMonoBeh
{
    [SerializeField]
    private GameObject _additionalMove = null;

    [SerializeField]
    private GameObject _playerMove = null;

    [SerializeField]
    private GameObject _enemyMove = null;

    private KeeperPanel _player;
    private KeeperPanel _enemy;

    private StoneField _stones;
    private StoneCell _flySample;

    /// <summary>
    /// -1 means no pending turn change; any value above -0.5 is time left for the field to stay
    /// still.
    /// </summary>
    private float _waitStatic = -1f;
    private bool _isPlayerMove;
    private bool _isAdditionalMove;

	void Awake()
	{
        _player = GetChild<KeeperPanel>("player");
        _enemy = GetChild<KeeperPanel>("enemy");

        HideMessages();
    }

    public void Setup(StoneField stones, StoneCell flySample)
    {
        _stones = stones;
        _flySample = flySample;

        _player.Setup(PveBattle.Player);
        _enemy.Setup(PveBattle.Enemy);

        _player.SetupVulnerability(_enemy.Keeper);
        _enemy.SetupVulnerability(_player.Keeper);

        SetCurMove(true);
        ShowPlayerMovePopup();
    }

    public void SetIPhoneX()
    {
        _player.GetComponent<RectTransform>().anchoredPosition = new Vector2(100, _player.GetComponent<RectTransform>().anchoredPosition.y);
        _enemy.GetComponent<RectTransform>().anchoredPosition = new Vector2(-100, _enemy.GetComponent<RectTransform>().anchoredPosition.y);
    }

    private void HideMessages()
    {
        _additionalMove.SetActive(false);
        _playerMove.SetActive(false);
        _enemyMove.SetActive(false);
    }

    /// <summary>
    /// With no pending wait on the player's turn, the field gets null for both drag items.
    /// Otherwise both are set to _flySample. Tips are off during the enemy's turn.
    /// </summary>
    private void SetCurMove(bool player)
    {
        _isPlayerMove = player;
        _player.ShowMove(_isPlayerMove && _waitStatic < 0f);
        _enemy.ShowMove(!_isPlayerMove && _waitStatic < 0f);
        if (_isPlayerMove && _waitStatic < 0f)
        {
            _stones.SetValidDragItem(null, null);
        }
        else
        {
            _stones.SetValidDragItem(_flySample, _flySample);
        }
        _stones.TipsDisabled = !_isPlayerMove;
    }

    public void OnMove()
    {
        if (!this.Visible) return;

        // SetCurMove runs with the same side, which hides both move markers and switches the field
        // to _flySample while the wait runs.
        _waitStatic = 0.5f;
        SetCurMove(_isPlayerMove);
    }

    private void ShowPlayerMovePopup()
    {
        _playerMove.SetActive(true);
        new TweenWait(2f, x => x.SetActive(false), _playerMove).DoAlive();
    }

    private void ShowEnemyMovePopup()
    {
        _enemyMove.SetActive(true);
        new TweenWait(2f, x => x.SetActive(false), _enemyMove).DoAlive();
    }

    private void GiveAdditionalMove()
    {
        _additionalMove.SetActive(true);
        new TweenWait(2f, x => x.SetActive(false), _additionalMove).DoAlive();
    }

    void Update()
    {
        if (_waitStatic > -0.5f)
        {
            if (_stones.IsStatic())
            {
                _waitStatic -= Time.deltaTime;
                if (_waitStatic < 0f)
                {
                    _waitStatic = -1f;
                    // _isPlayerMove is flipped here, and SetCurMove below flips it back, so the
                    // same side moves again. If the enemy had made the bomb, the flipped value is
                    // true and the bot moves again.
                    if (_stones.IsSwapMakeBomb)
                    {
                        _stones.IsSwapMakeBomb = false;
                        _isPlayerMove = !_isPlayerMove;
                        GiveAdditionalMove();
                        if (_isPlayerMove)
                            StartCoroutine(MakeBotMove());
                    }
                    else if (_isPlayerMove)
                    {
                        ShowEnemyMovePopup();
                        StartCoroutine(MakeBotMove());
                    }
                    else
                        ShowPlayerMovePopup();
                    SetCurMove(!_isPlayerMove);
                }
            }
            else
            {
                // Any movement restarts the half-second count, so the turn changes only after 0.5
                // s of stillness.
                _waitStatic = 0.5f;
            }
        }
    }

    /// <summary>
    /// Returns the transform the collected stone goes to, or null when hidden or when the stone
    /// matches neither harvest. The element harvest is checked first, so it wins if the ability
    /// uses the same stone.
    /// </summary>
    public Transform OnPreCollect(StoneCell cell, Elements stone)
    {
        if (!this.Visible) return null;

        if (_isPlayerMove)
        {
            if (_player.Keeper.Model.Element.HarvestType == stone)
            {
                _enemy.ApplyDamage(_player.Keeper);
                return _enemy.GetStaminaPlace();
            }
            else if (_player.Keeper.Model.Abilities[0].HarvestType == stone)
            {
                _player.IncAbility();
                return _player.GetAbilityPlace();
            }
        }
        else
        {
            if (_enemy.Keeper.Model.Element.HarvestType == stone)
            {
                _player.ApplyDamage(_enemy.Keeper);
                return _player.GetStaminaPlace();
            }
            else if (_enemy.Keeper.Model.Abilities[0].HarvestType == stone)
            {
                _enemy.IncAbility();
                return _enemy.GetAbilityPlace();
            }
        }

        return null;
    }

    /// <summary>
    /// Counts cells with the same Color as the first cell, the first cell included.
    /// </summary>
    private int GetOneColorCount(List<StoneCell> combo)
    {
        int count = 1;
        for (int i = 1; i < combo.Count; i++)
            if (combo[i].Color == combo[0].Color) count++;
        return count;
    }

    /// <summary>
    /// Returns the index of a tip whose key stone equals harvest (any stone when harvest is None)
    /// with at least minCount combo cells, or -1. A later tip replaces the current pick only if its
    /// combo is strictly longer and its one-colour count is not lower.
    /// </summary>
    private int FoundCombo(List<KeyValuePair<StoneCell, List<StoneCell>>> tips, Elements harvest, int minCount)
    {
        bool withHarvest = harvest != Elements.None;
        int index = -1;
        List<StoneCell> found = null;
        int maxOneColor = 0;
        for (int i = 0; i < tips.Count; i++)
        {
            if (withHarvest == true)
                if (tips[i].Key.Stone != harvest) continue;
            if (tips[i].Value.Count < minCount) continue;
            if (found != null)
            {
                if (found.Count >= tips[i].Value.Count) continue;
                if (maxOneColor > GetOneColorCount(tips[i].Value)) continue;
            }
            index = i;
            found = tips[i].Value;
            maxOneColor = GetOneColorCount(tips[i].Value);
        }

        return index;
    }

    /// <summary>
    /// The bot waits 2.5 s. While there are no tips, it polls every 0.5 s, plays any bomb for its
    /// harvest at once, and rereads tips only when the field is static. Its order of choice is:
    /// harvest combo of 5+, ability combo of 5+, harvest bomb, any harvest combo, any ability
    /// combo, then a random tip.
    /// </summary>
    private IEnumerator MakeBotMove()
    {
        yield return new WaitForSeconds(2.5f);

        var tips = _stones.GetTips();
        while (tips.Count == 0)
        {
            yield return new WaitForSeconds(0.5f);
            var anyBomb = _stones.GetBombForHarvest(_enemy.Keeper.Model.Element.HarvestType, -1);
            if (anyBomb != null)
            {
                _stones.MakeBotMove(anyBomb, null);
                yield break;
            }
            if (_stones.IsStatic())
                tips = _stones.GetTips();
        }

        // ищем комбо для известного харвеста
        int idx = FoundCombo(tips, _enemy.Keeper.Model.Element.HarvestType, 5);
        if (idx != -1)
        {
            // A move swaps the tip's key cell with the last cell of its combo list.
            _stones.MakeBotMove(tips[idx].Key, tips[idx].Value[tips[idx].Value.Count - 1]);
            yield break;
        }

        // ищем комбо для нужных способностей
        idx = FoundCombo(tips, _enemy.Keeper.Model.Abilities[0].HarvestType, 5);
        if (idx != -1)
        {
            _stones.MakeBotMove(tips[idx].Key, tips[idx].Value[tips[idx].Value.Count - 1]);
            yield break;
        }

        // ищем любую бомбу для harvest
        var bomb = _stones.GetBombForHarvest(_enemy.Keeper.Model.Element.HarvestType, 3);
        if (bomb != null)
        {
            _stones.MakeBotMove(bomb, null);
            yield break;
        }

        idx = FoundCombo(tips, _enemy.Keeper.Model.Element.HarvestType, 1);
        if (idx != -1)
        {
            _stones.MakeBotMove(tips[idx].Key, tips[idx].Value[tips[idx].Value.Count - 1]);
            yield break;
        }

        idx = FoundCombo(tips, _enemy.Keeper.Model.Abilities[0].HarvestType, 1);
        if (idx != -1)
        {
            _stones.MakeBotMove(tips[idx].Key, tips[idx].Value[tips[idx].Value.Count - 1]);
            yield break;
        }

        // ходим рандомно
        idx = UnityEngine.Random.Range(0, tips.Count);
        _stones.MakeBotMove(tips[idx].Key, tips[idx].Value[tips[idx].Value.Count - 1]);
    }
}
