// Stand-in for the Unity engine: Keyframe, one key of an AnimationCurve.
namespace UnityEngine
{
    /// <summary>
    /// A key of an AnimationCurve: a value at a time, with the slopes the curve has when it
    /// arrives (inTangent) and leaves (outTangent). An infinite tangent makes the curve step.
    /// </summary>
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        /// <summary>A key with flat tangents.</summary>
        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
            inTangent = 0f;
            outTangent = 0f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }
}
