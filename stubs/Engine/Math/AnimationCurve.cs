// Stand-in for the Unity engine: AnimationCurve, a value that varies along time through keys.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// A curve through keys kept sorted by time. Between two keys it is a cubic Hermite segment
    /// built from the keys' tangents (a straight line when the tangents equal the segment's slope).
    /// Before the first key and after the last one it holds the end value.
    /// </summary>
    [Serializable]
    public class AnimationCurve
    {
        private readonly List<Keyframe> _keys = new List<Keyframe>();

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            if (keys != null)
            {
                _keys.AddRange(keys);
                SortKeys();
            }
        }

        /// <summary>A straight line from (timeStart, valueStart) to (timeEnd, valueEnd).</summary>
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(
                new Keyframe(timeStart, valueStart, slope, slope),
                new Keyframe(timeEnd, valueEnd, slope, slope));
        }

        /// <summary>A copy of the keys; assigning replaces them all.</summary>
        public Keyframe[] keys
        {
            get { return _keys.ToArray(); }
            set
            {
                _keys.Clear();
                if (value != null)
                {
                    _keys.AddRange(value);
                    SortKeys();
                }
            }
        }

        public int length
        {
            get { return _keys.Count; }
        }

        /// <summary>Inserts a key in time order and returns its index, or -1 if a key already has that time.</summary>
        public int AddKey(Keyframe key)
        {
            int index = 0;
            while (index < _keys.Count && _keys[index].time < key.time)
            {
                index++;
            }
            if (index < _keys.Count && _keys[index].time == key.time)
            {
                return -1;
            }
            _keys.Insert(index, key);
            return index;
        }

        public int AddKey(float time, float value)
        {
            return AddKey(new Keyframe(time, value));
        }

        /// <summary>The curve's value at time; 0 when the curve has no keys.</summary>
        public float Evaluate(float time)
        {
            int count = _keys.Count;
            if (count == 0)
            {
                return 0f;
            }
            if (count == 1 || time <= _keys[0].time)
            {
                return _keys[0].value;
            }
            if (time >= _keys[count - 1].time)
            {
                return _keys[count - 1].value;
            }

            int right = 1;
            while (_keys[right].time < time)
            {
                right++;
            }
            Keyframe k0 = _keys[right - 1];
            Keyframe k1 = _keys[right];
            float dt = k1.time - k0.time;
            if (dt <= 0f)
            {
                return k1.value;
            }
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            {
                return k0.value;
            }

            float s = (time - k0.time) / dt;
            float s2 = s * s;
            float s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }

        private void SortKeys()
        {
            // OrderBy is stable, so keys with equal times stay in the order they were given.
            List<Keyframe> sorted = _keys.OrderBy(k => k.time).ToList();
            _keys.Clear();
            _keys.AddRange(sorted);
        }
    }
}
