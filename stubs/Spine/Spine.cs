// Stand-in for the Spine runtime (spine-csharp): skeletons with slots and bones, and the animation state that plays
// named animations on tracks. Animations only take time on the virtual clock: nothing is posed or drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
    /// <summary>
    /// A list whose backing array the callers read directly (Items, first Count entries).
    /// </summary>
    public class ExposedList<T>
    {
        public T[] Items = new T[0];
        public int Count;

        public void Add(T item)
        {
            if (Count == Items.Length)
                Array.Resize(ref Items, Count + 1);
            Items[Count++] = item;
        }
    }

    /// <summary>
    /// A named animation and how long one pass of it takes, in seconds.
    /// </summary>
    public class Animation
    {
        public Animation(string name, float duration)
        {
            Name = name;
            Duration = duration;
        }

        public string Name { get; private set; }
        public float Duration { get; private set; }
    }

    public class SlotData
    {
        public string name;

        public SlotData(string name)
        {
            this.name = name;
        }
    }

    public class BoneData
    {
        public string name;

        public BoneData(string name)
        {
            this.name = name;
        }
    }

    /// <summary>
    /// What a skeleton is made of: its slots and bones by name, and its animations.
    /// </summary>
    public class SkeletonData
    {
        /// <summary>
        /// The length of an animation whose length the data does not give.
        /// </summary>
        public const float DefaultDuration = 1f;

        private readonly Dictionary<string, Animation> _animations = new Dictionary<string, Animation>();
        private readonly bool _anyAnimation;

        /// <summary>
        /// animations: "name" or "name:seconds" entries. With none listed, every animation name exists, made when first
        /// asked for, DefaultDuration long.
        /// </summary>
        public SkeletonData(IEnumerable<string> animations, IEnumerable<string> slots, IEnumerable<string> bones)
        {
            SlotNames = new List<string>(slots ?? new string[0]);
            BoneNames = new List<string>(bones ?? new string[0]);
            foreach (string entry in animations ?? new string[0])
            {
                string[] parts = entry.Split(':');
                float duration = DefaultDuration;
                if (parts.Length > 1)
                    float.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out duration);
                _animations[parts[0].Trim()] = new Animation(parts[0].Trim(), duration);
            }
            _anyAnimation = _animations.Count == 0;
        }

        internal List<string> SlotNames { get; private set; }
        internal List<string> BoneNames { get; private set; }

        /// <summary>
        /// The animation of that name, or null when the data lists its animations and this is not one of them.
        /// </summary>
        public Animation FindAnimation(string animationName)
        {
            Animation animation;
            if (_animations.TryGetValue(animationName, out animation))
                return animation;
            if (!_anyAnimation)
                return null;
            animation = new Animation(animationName, DefaultDuration);
            _animations[animationName] = animation;
            return animation;
        }
    }

    public class Slot
    {
        public SlotData data;

        public Slot(SlotData data)
        {
            this.data = data;
        }

        /// <summary>
        /// The slot's alpha (0 hides what it shows); the setup pose has 1.
        /// </summary>
        public float A = 1f;
    }

    public class Bone
    {
        public BoneData data;

        public Bone(BoneData data)
        {
            this.data = data;
        }

        /// <summary>
        /// The bone's position in the world, given the transform of the skeleton's object; the stand-in's bones all
        /// sit at the skeleton's origin.
        /// </summary>
        public Vector3 GetWorldPosition(Transform transform)
        {
            return transform.TransformPoint(Vector3.zero);
        }
    }

    /// <summary>
    /// One skeleton made from its data: a slot and a bone for each name the data has.
    /// </summary>
    public class Skeleton
    {
        public Skeleton(SkeletonData data)
        {
            Data = data;
            Slots = new ExposedList<Slot>();
            Bones = new ExposedList<Bone>();
            foreach (string slotName in data.SlotNames)
                Slots.Add(new Slot(new SlotData(slotName)));
            foreach (string boneName in data.BoneNames)
                Bones.Add(new Bone(new BoneData(boneName)));
        }

        public SkeletonData Data { get; private set; }
        public ExposedList<Slot> Slots { get; private set; }
        public ExposedList<Bone> Bones { get; private set; }

        /// <summary>
        /// Puts every slot back to its setup look.
        /// </summary>
        public void SetToSetupPose()
        {
            for (int i = 0; i < Slots.Count; i++)
                Slots.Items[i].A = 1f;
        }
    }

    public class AnimationStateData
    {
        public AnimationStateData(SkeletonData skeletonData)
        {
            SkeletonData = skeletonData;
        }

        public SkeletonData SkeletonData { get; private set; }
    }

    /// <summary>
    /// One animation playing, or waiting to play, on a track.
    /// </summary>
    public class TrackEntry
    {
        internal readonly Animation Animation;
        internal readonly bool Loop;

        /// <summary>
        /// Seconds after the entry before it on the track started that this one starts.
        /// </summary>
        internal readonly float Delay;

        /// <summary>
        /// Seconds this entry has played.
        /// </summary>
        internal float TrackTime;

        internal TrackEntry Next;

        internal TrackEntry(Animation animation, bool loop, float delay)
        {
            Animation = animation;
            Loop = loop;
            Delay = delay;
        }
    }

    /// <summary>
    /// Plays animations on numbered tracks: SetAnimation starts one now, AddAnimation queues one after the last queued
    /// on its track. A queued entry with a delay of 0 or less starts when the one before it ends (a looping one at the
    /// end of its current pass, plus the delay); a non-looping entry with nothing after it stays on its last frame.
    /// </summary>
    public class AnimationState
    {
        private readonly List<TrackEntry> _tracks = new List<TrackEntry>();

        public AnimationState(AnimationStateData data)
        {
            Data = data;
        }

        public AnimationStateData Data { get; private set; }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            TrackEntry entry = new TrackEntry(Find(animationName), loop, 0f);
            Track(trackIndex);
            _tracks[trackIndex] = entry;
            return entry;
        }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            Track(trackIndex);
            TrackEntry last = _tracks[trackIndex];
            if (last == null)
                return SetAnimation(trackIndex, animationName, loop);
            while (last.Next != null)
                last = last.Next;
            if (delay <= 0f)
            {
                float duration = last.Animation.Duration;
                if (last.Loop && duration > 0f)
                    delay += duration * (1 + (int)(last.TrackTime / duration));
                else
                    delay += Mathf.Max(duration, last.TrackTime);
            }
            TrackEntry entry = new TrackEntry(Find(animationName), loop, delay);
            last.Next = entry;
            return entry;
        }

        public void ClearTrack(int trackIndex)
        {
            if (trackIndex < _tracks.Count)
                _tracks[trackIndex] = null;
        }

        /// <summary>
        /// Advances every track by delta seconds, moving on to queued entries whose time has come.
        /// </summary>
        public void Update(float delta)
        {
            for (int i = 0; i < _tracks.Count; i++)
            {
                TrackEntry current = _tracks[i];
                if (current == null)
                    continue;
                current.TrackTime += delta;
                while (current.Next != null && current.TrackTime >= current.Next.Delay)
                {
                    TrackEntry next = current.Next;
                    next.TrackTime = current.TrackTime - next.Delay;
                    current = next;
                }
                _tracks[i] = current;
            }
        }

        private Animation Find(string animationName)
        {
            Animation animation = Data.SkeletonData.FindAnimation(animationName);
            if (animation == null)
                throw new ArgumentException("Animation not found: " + animationName, "animationName");
            return animation;
        }

        private void Track(int trackIndex)
        {
            while (_tracks.Count <= trackIndex)
                _tracks.Add(null);
        }
    }
}
