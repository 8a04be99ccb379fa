using theGame;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Combat
{
    /// <summary>
    /// Registration runs in Start, so it comes after the Init call that CombatBuildingView makes
    /// right after instantiating the chest.
    /// </summary>
    public class CombatChest : MapObjView
    {
        public SpriteRenderer LeftSideImage;
        public SpriteRenderer RightSideImage;
        public SpriteRenderer TopSideImage;
        public jmContainer Container;
        public UserCombatChest CombatChestInfo;
        public CombatBuildingView CombatBuild;
        public CombatChestOverHud OverHud;
        public UnityAction OnActionHideHud;
        public UnityAction<GameObject> OnActionDeleteChest;
        public CombatChestAnimation ChestAnimation;

        void Start()
        {
            gameObject.AddComponent<ThingViewLink>().View = this;
            AddFunc(MapObjType.CombatChest);
        }

        // Update is called once per frame
        void Update()
        {
        }

        /// <summary>
        /// Init binds the stored chest, finds its container config by ChestId, starts the matching
        /// animation and fills the over-HUD.
        /// </summary>
        public void Init(UserCombatChest combatChest)
        {
            this.CombatChestInfo = combatChest;
            string nameChest = combatChest.ChestId;
            // If no container id matches, Container stays null and the over-HUD is initialised
            // with null.
            Container = DataStorage.Containers.containers.Find(go => go.id == nameChest);
            // A timer above 1 plays the Complete animation, otherwise Idle: a timer of 1 still
            // shows Idle.
            ChestAnimation.PlayAnimation(nameChest, this.CombatChestInfo.Timer > 1
                ? CombatChestAnimation.AnimationState.Complete
                : CombatChestAnimation.AnimationState.Idle);
            
            OverHud.Init(Container, this.CombatChestInfo);
        }

        public void HideHud()
        {
            OverHud.Hide();
        }
    }
}
