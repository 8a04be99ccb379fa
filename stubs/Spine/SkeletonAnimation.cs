// Stand-in for the Spine runtime for Unity (spine-unity): SkeletonAnimation, the component that holds a skeleton and
// plays its animations each frame on the virtual clock. Nothing is drawn; its MeshRenderer only carries the sorting.
using UnityEngine;

namespace Spine.Unity
{
    [RequireComponent(typeof(MeshRenderer))]
    public class SkeletonAnimation : MonoBehaviour
    {
        /// <summary>
        /// The stand-in's skeleton data (what Spine's SkeletonDataAsset holds): animation entries "name" or
        /// "name:seconds" (none listed: every name exists, 1 s long), slot names and bone names.
        /// </summary>
        public string[] Animations = new string[0];
        public string[] Slots = new string[0];
        public string[] Bones = new string[0];

        private Skeleton _skeleton;
        private AnimationState _state;

        /// <summary>
        /// Made on first use, so a skeleton read before Awake (or on an inactive object) still works.
        /// </summary>
        public Skeleton skeleton
        {
            get
            {
                Initialize();
                return _skeleton;
            }
        }

        public Skeleton Skeleton
        {
            get { return skeleton; }
        }

        public AnimationState state
        {
            get
            {
                Initialize();
                return _state;
            }
        }

        private void Initialize()
        {
            if (_skeleton != null)
                return;
            SkeletonData data = new SkeletonData(Animations, Slots, Bones);
            _skeleton = new Skeleton(data);
            _state = new AnimationState(new AnimationStateData(data));
        }

        private void Update()
        {
            if (_state != null)
                _state.Update(Time.deltaTime);
        }
    }
}
