/*
 * Shows the user's combat chests on the combat building and routes their callbacks. Awake spawns
 * one CombatChest per stored chest that has a slot, parents it to that slot's anchor and wires
 * callbacks so any chest can hide every HUD or remove itself. The resulting list backs
 * CheckOpenChest and the HUD hiding, and a click opens the "pvp_chest" screen.
 */
using System;
using System.Collections.Generic;
using Farm;
using theGame;
using UnityEngine;
using UnityEngine.Events;

namespace Combat
{
    public class CombatBuildingView : FarmSelectable
    {
        private CombatBuilding _combatBuilding;
        private List<CombatChest> _combatChest = new List<CombatChest>();

        private void Awake()
        {
            // The building component must be fetched first, since it supplies the chest prefab and
            // the anchor array used in the loop.
            _combatBuilding = GetComponent<CombatBuilding>();

            List<UserCombatChest> tempChests = DataStorage.User.CombatChests;
            for (int index = 0; index < tempChests.Count; index++)
            {
                var chest = tempChests[index];
                // A position of -1 means the chest holds no slot, so it is not shown on the
                // building.
                if (chest.ChestPosition == -1)
                {
                    continue;
                }
                // The anchor is picked by the chest's own slot, so the slot must be a valid
                // ChestPosition index.
                CombatChest cc = Instantiate(_combatBuilding.PtrCombatChest, _combatBuilding.ChestPosition[chest.ChestPosition]);
                // The transform is reset so the chest sits exactly on its anchor regardless of the
                // prefab's own transform.
                cc.transform.localScale = Vector3.one;
                cc.transform.localPosition = Vector3.zero;
                cc.transform.localEulerAngles = Vector3.zero;
                cc.OnActionHideHud = OnHideHud;
                cc.OnActionDeleteChest = OnActionDeleteChest;
                cc.CombatBuild = this;
                cc.Init(chest);
                _combatChest.Add(cc);
            }
        }

        /// <summary>
        /// Returns the first spawned chest whose timer is above zero, or null when there is none.
        /// </summary>
        public CombatChest CheckOpenChest()
        {
            foreach (var chest in _combatChest)
            {
                if (chest.CombatChestInfo.Timer > 0)
                {
                    return chest;
                }
            }

            return null;
        }

        void OnActionDeleteChest(GameObject go)
        {
            // If no tracked chest owns the object, Find yields null and Remove does nothing, but
            // the object is still destroyed.
            var chestRemove = _combatChest.Find(g => g.gameObject == go);
            _combatChest.Remove(chestRemove);
            Destroy(go);
        }

        void OnHideHud()
        {
            foreach (var chest in _combatChest)
            {
                chest.HideHud();
            }
        }

        /// <summary>
        /// Each pass recounts the stored chests that hold a position, so the loop ends only once
        /// that count reaches three, adding a randomly picked container each time it is short.
        /// </summary>
        void GenerationRandomChest()
        {
            while (true)
            {
                int count = 0;
                List<UserCombatChest> tempChests = DataStorage.User.CombatChests;
                foreach (var chest in tempChests)
                {
                    if (chest.ChestPosition != -1)
                        count += 1;
                }

                if (count >= 3)
                {
                    break;
                }

                int chestCount = Helper.SyncRand(0, DataStorage.Containers.containers.Count);
                DataStorage.User.AddNewCombatChest(DataStorage.Containers.containers[chestCount]);
            }
        }

        // Update is called once per frame
        void Update()
        {
        }

        public override void OnClick()
        {
            base.OnClick();
            ScreenManager.CurManager.SwitchScreen("pvp_chest");
        }
    }
}
