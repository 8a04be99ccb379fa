using theGame;
using UnityEngine;
using UnityEngine.UI;

namespace Combat
{
    /// <summary>
    /// Battle building that holds the chest slot anchors and the chest prefab.
    /// </summary>
    public class CombatBuilding : MapObjView
    {
        /// <summary>
        /// Slots are indexed by a chest's position in the user's chest list.
        /// </summary>
        public Transform[] ChestPosition;
        public CombatChest PtrCombatChest;

        // Use this for initialization
        void Start()
        {
            gameObject.AddComponent<ThingViewLink>().View = this;
            AddFunc(MapObjType.CombatBuilding);
        }

        // Update is called once per frame
        void Update()
        {
        }
    }
}
