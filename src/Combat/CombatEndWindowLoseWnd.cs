using UnityEngine;
using UnityEngine.UI;

namespace Combat
{
    /// <summary>
    /// Окно конца сражения, проигрыш.
    /// </summary>
    public class CombatEndWindowLoseWnd : CombatEndWindow
    {
        public Text RatingPvPText;

        /// <summary>
        /// A loss costs five cups, never going below 0: 3 becomes 0.
        /// </summary>
        private readonly int _ratingNumber = 5;
        // Use this for initialization
        private void Awake()
        {
        }

        // Update is called once per frame
        private void Update()
        {
        }

        /// <summary>
        ///     Инициализируем окно.
        /// </summary>
        public override void Init()
        {
            base.Init();

            RatingPvPText.text = utils.Lang.Get("i_pvp_change_cups", _ratingNumber);
            DataStorage.User.CombatRating -= _ratingNumber;
            if (DataStorage.User.CombatRating <= 0)
                DataStorage.User.CombatRating = 0;
            DataStorage.User.SaveGame();
        }
    }
}
