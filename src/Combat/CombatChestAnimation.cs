/*
 * Plays Spine chest animations named "<chest id>_<state suffix>" on track 0. When the skeleton
 * lacks that clip, the chest part is replaced by "pvpFire" and an error is logged, so every chest
 * still shows a same-state clip. The Idle and Complete clips loop, while Open plays once.
 */
using Spine.Unity;
using UnityEngine;

namespace Combat
{
    public class CombatChestAnimation : MonoBehaviour
    {
        public enum AnimationState
        {
            Idle,
            Complete,
            Open
        }

        public SkeletonAnimation ChestSkeletonAnimation;

        // Use this for initialization
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }

        /// <summary>
        /// Returns false when no skeleton component is assigned, so a missing reference falls
        /// through to the fallback clip.
        /// </summary>
        bool HaveAnim(string clip)
        {
            if (ChestSkeletonAnimation != null)
            {
                return ChestSkeletonAnimation.state.Data.SkeletonData.FindAnimation(clip) != null;
            }

            return false;
        }

        public void PlayAnimation(string nameChest, AnimationState state)
        {
            string nameClip = nameChest;
            string nameState = string.Empty;
            switch (state)
            {
                case AnimationState.Idle:
                    nameState = "animIdle";
                    break;
                case AnimationState.Complete:
                    nameState = "animComplete";
                    break;
                case AnimationState.Open:
                    nameState = "animOpens";
                    break;
            }

            // For a chest id X in Idle, a missing "X_animIdle" switches playback to
            // "pvpFire_animIdle"; the fallback name itself is not checked.
            if (!HaveAnim(nameClip + "_" + nameState))
            {
                nameClip = "pvpFire";
                Debug.LogError("Chest := " + nameChest + "_" + nameState + ", not found!");
            }

            // The pose is reset so bones left by the previous clip do not carry into the new one.
            ChestSkeletonAnimation.skeleton.SetToSetupPose();
            ChestSkeletonAnimation.state.SetAnimation(0, nameClip + "_" + nameState, state != AnimationState.Open);
        }
    }
}
