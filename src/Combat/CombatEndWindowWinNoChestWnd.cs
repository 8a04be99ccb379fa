using UnityEngine;
using UnityEngine.UI;

namespace Combat
{
    /// <summary>
    /// Окно конца сражения когда сундуки "закончились".
    /// </summary>
    public class CombatEndWindowWinNoChestWnd : CombatEndWindow
    {
        public Text RatingPvPText;

        /// <summary>
        /// A win without a chest gives five cups and no chest.
        /// </summary>
        private readonly int _ratingNumber = 5;
        // Use this for initialization
        private void Start()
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
            DataStorage.User.CombatRating += _ratingNumber;
            if (DataStorage.User.CombatRating <= 0)
                DataStorage.User.CombatRating = 0;
            DataStorage.User.SaveGame();
        }
    }
}
