using UnityEngine;
using UnityEngine.UI;

namespace Combat
{
    /// <summary>
    /// Окно конца сражения, ничья.
    /// </summary>
    public class CombatEndWindowDrawWnd : CombatEndWindow
    {
        public Text RatingPvPText;

        /// <summary>
        /// A draw costs one cup.
        /// </summary>
        private readonly int _ratingNumber = 1;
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

            RatingPvPText.text = "  " + utils.Lang.Get("i_pvp_change_cups", _ratingNumber);
            // Rating is stored at once and never goes below 0: 3 cups becomes 2, 0 stays 0.
            DataStorage.User.CombatRating -= _ratingNumber;
            if (DataStorage.User.CombatRating <= 0)
                DataStorage.User.CombatRating = 0;
            DataStorage.User.SaveGame();
        }
    }
}
