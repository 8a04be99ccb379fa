using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using utils;

namespace Combat
{
    /// <summary>
    /// One side's panel in a PvP battle: the player's name and icon, the level goals with this side's counts, the
    /// moves, and the turn timer, which runs down while it is this side's turn.
    /// </summary>
    public class Match3InfoWindow : ExtMonoBeh
    {
        /// <summary>
        /// Seconds a side has for its move.
        /// </summary>
        public float TurnTime = 20f;

        private Text _name;
        private Image _icon;
        private Text _moves;
        private Text _timer;
        private Image _turn;
        private GameTaskItem _sample;

        private bool _myTurn;
        private float _timerTurn;
        private int _playerMove;

        private readonly List<GameTaskItem> _tasks = new List<GameTaskItem>();

        /// <summary>
        /// This side's count per goal, indexed as Tasks; at least two entries.
        /// </summary>
        private readonly List<int> _taskVal = new List<int>();

        private void Awake()
        {
            _name = GetChild<Text>("txt_name");
            _icon = GetChild<Image>("avatar");
            _moves = GetChild<Text>("txt_move_val");
            _timer = GetChild<Text>("txt_timer");
            _turn = GetChild<Image>("turn");
            _sample = GetChild<GameTaskItem>("item");
            IsTimerCounting = true;
        }

        public List<GameTaskItem> Tasks
        {
            get { return _tasks; }
        }

        public List<int> TaskVal
        {
            get { return _taskVal; }
        }

        /// <summary>
        /// Off, the turn timer holds (the PvP tutorial's first steps).
        /// </summary>
        public bool IsTimerCounting { get; set; }

        public int PlayerMove
        {
            get { return _playerMove; }
            set
            {
                _playerMove = value;
                _moves.text = _playerMove.ToString();
            }
        }

        public void SetPlayerNameAndIcon(string userName, string iconId)
        {
            SetNameAndIcon(userName, iconId);
        }

        public void SetEnemyNameAndIcon(string userName, string iconId)
        {
            SetNameAndIcon(userName, iconId);
        }

        private void SetNameAndIcon(string userName, string iconId)
        {
            _name.text = userName;
            _icon.sprite = ResStorage.GetSprite(DataStorage.User.GetDbPlayerIcon(iconId).IconImage);
        }

        /// <summary>
        /// Shows the level's goals with this side's counts at zero.
        /// </summary>
        public void SetTargets(JSONArray targets)
        {
            Helper.ResizePool(_tasks, _sample, targets.Count);
            _taskVal.Clear();
            for (int i = 0; i < targets.Count; i++)
            {
                _tasks[i].Setup(targets[i]);
            }
            for (int i = 0; i < Mathf.Max(targets.Count, 2); i++)
            {
                _taskVal.Add(0);
            }
        }

        /// <summary>
        /// Starting a turn gives the side the full turn time; ending it stops the timer.
        /// </summary>
        public void SetMyTurn(bool myTurn)
        {
            _myTurn = myTurn;
            _timerTurn = myTurn ? TurnTime : 0f;
            _turn.enabled = myTurn;
            UpdateTimer();
        }

        public bool IsMyTurn()
        {
            return _myTurn;
        }

        /// <summary>
        /// Seconds left of this side's turn.
        /// </summary>
        public float GetTimerTurn()
        {
            return _timerTurn;
        }

        /// <summary>
        /// True when every goal is reached; a level without goals never is.
        /// </summary>
        public bool IsCompleted()
        {
            if (_tasks.Count == 0)
            {
                return false;
            }
            foreach (GameTaskItem task in _tasks)
            {
                if (task.Visible && !task.IsComplete)
                {
                    return false;
                }
            }
            return true;
        }

        private void Update()
        {
            if (!_myTurn || !IsTimerCounting)
            {
                return;
            }

            _timerTurn = Mathf.Max(0f, _timerTurn - Time.deltaTime);
            UpdateTimer();
        }

        private void UpdateTimer()
        {
            _timer.text = _myTurn ? Mathf.CeilToInt(_timerTurn).ToString() : string.Empty;
        }
    }
}
