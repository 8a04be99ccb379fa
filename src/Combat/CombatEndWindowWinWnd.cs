/*
 * Victory variant of the end-of-combat window. Init wires the close button through the base class
 * and shows the rating gain. It then picks a chest using the rating from before the win and tints
 * three images with that chest's colours. Finally it adds the fixed gain, stores the chest on the
 * user and saves.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Combat
{
    /// <summary>
    /// Окно конца сражения, победа.
    /// </summary>
    public class CombatEndWindowWinWnd : CombatEndWindow
    {
        public Text RatingPvPText;

        public Image LeftSideImage;

        public Image RightSideImage;

        public Image TopSideImage;

        public Text NameChest;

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
            // The chest is chosen before the rating is raised at the end of Init, so GetChest
            // receives the pre-win rating.
            var chest = DataStorage.Chests.GetChest(DataStorage.User.CombatRating);
            Color col = Color.white;

            // Each stored colour is prefixed with "#" before parsing; when parsing fails, that
            // image keeps its current colour.
            if (ColorUtility.TryParseHtmlString("#" + chest.colorLeft, out col))
                LeftSideImage.color = col;

            if (ColorUtility.TryParseHtmlString("#" + chest.colorRight, out col))
                RightSideImage.color = col;

            if (ColorUtility.TryParseHtmlString("#" + chest.colorTop, out col))
                TopSideImage.color = col;

            NameChest.text = utils.Lang.Get(chest.name);
            NameChest.color = Color.black;

            DataStorage.User.CombatRating += _ratingNumber;
            // The clamp only changes anything when the rating was already at -5 or lower, e.g. a
            // stored -7 becomes -2 and is then set to 0.
            if (DataStorage.User.CombatRating <= 0)
                DataStorage.User.CombatRating = 0;

            DataStorage.User.AddNewCombatChest(chest);

            DataStorage.User.SaveGame();
        }
    }
}
