// Stand-in for the Unity engine: the Animation and Animator components, which keep their play state on the virtual clock but move nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Plays baked clips by name. The stand-in has no clip data: every clip counts as lasting
    /// PlaceholderClipLength seconds of Time.time, after which isPlaying turns false.
    /// </summary>
    public sealed class Animation : Behaviour
    {
        internal const float PlaceholderClipLength = 1f;

        [NonSerialized]
        private string _playing;

        [NonSerialized]
        private float _endTime;

        private Animation()
        {
        }

        /// <summary>True while a clip started by Play has not yet run its length (and the component is active).</summary>
        public bool isPlaying
        {
            get { return _playing != null && Time.time < _endTime && isActiveAndEnabled; }
        }

        /// <summary>Plays the default clip from its start.</summary>
        public bool Play()
        {
            return Play("");
        }

        /// <summary>Plays the named clip from its start, stopping the one playing; false when the component is inactive.</summary>
        public bool Play(string animation)
        {
            if (!isActiveAndEnabled)
                return false;
            _playing = animation ?? "";
            _endTime = Time.time + PlaceholderClipLength;
            return true;
        }

        public void Stop()
        {
            _playing = null;
        }
    }

    /// <summary>
    /// Runs a state machine of clips driven by named parameters. The stand-in keeps the parameters the game sets
    /// so it can read them back; Rebind returns them to their defaults.
    /// </summary>
    public sealed class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();

        private Animator()
        {
        }

        public void SetBool(string name, bool value)
        {
            _bools[name] = value;
        }

        public bool GetBool(string name)
        {
            return _bools.TryGetValue(name, out bool value) && value;
        }

        /// <summary>Ends playback of a recording; the stand-in records nothing, so there is nothing to stop.</summary>
        public void StopPlayback()
        {
        }

        /// <summary>Starts the state machine over: parameters go back to their defaults.</summary>
        public void Rebind()
        {
            _bools.Clear();
        }
    }
}
