/*
 * Each frame moves a target transform to the named Spine bone's world x and y, keeping the
 * target's own z.
 */
using UnityEngine;

internal class SpineJointBind : ExtMonoBeh
{
    [SerializeField] string _boneName;
    [SerializeField] Transform _object;

    void Update()
    {
        if (_object != null)
        {
            Spine.Bone bone = null;
            var skeletonAnimation = this.GetComponent<Spine.Unity.SkeletonAnimation>();
            var items = skeletonAnimation.skeleton.Bones.Items;
            // The whole list is scanned, so if names repeat the last match wins; no match leaves
            // the target where it is.
            for(int i = 0; i < items.Length; i++)
            {
                if(items[i].data.name == _boneName)
                {
                    bone = items[i];
                }
            }
            if (bone != null)
            {
                Vector3 pos = bone.GetWorldPosition(this.transform);
                _object.position = new Vector3(pos.x, pos.y, _object.position.z);
            }
        }
    }
}
