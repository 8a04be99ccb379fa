// Stand-in for the Unity engine: sound (clips, sources, the listener); nothing is heard, but play state follows the virtual clock.
using System;

namespace UnityEngine
{
    /// <summary>A sound. A blank placeholder lasts PlaceholderLength seconds.</summary>
    public sealed class AudioClip : Object, IArtAsset
    {
        internal const float PlaceholderLength = 1f;

        /// <summary>The sample rate that AudioSource.Play(delay) counts its delay in.</summary>
        internal const int SampleRate = 44100;

        private float _length = PlaceholderLength;

        private AudioClip()
        {
        }

        /// <summary>The duration in seconds.</summary>
        public float length
        {
            get { return _length; }
        }
    }

    /// <summary>
    /// Plays clips. isPlaying follows Time.time: a clip started by Play plays for its length (for ever with loop),
    /// a PlayOneShot sound for its clip's length; Pause holds both and UnPause resumes where they were. A disabled
    /// or inactive source plays nothing and reports isPlaying false. Play state is not copied by Instantiate.
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        private AudioClip _clip;
        private float _volume = 1f;
        private bool _loop;
        private bool _mute;
        private float _spatialBlend;

        // Set by Play, cleared by Stop, by assigning a clip, or when a clip that ended is looked at again.
        [NonSerialized]
        private bool _started;

        // The Time.time at which the clip playback began (later than now while a delayed Play waits).
        [NonSerialized]
        private float _startTime;

        [NonSerialized]
        private bool _paused;

        [NonSerialized]
        private float _pausedAt;

        // The Time.time at which the last PlayOneShot sound ends.
        [NonSerialized]
        private float _oneShotsEnd;

        private AudioSource()
        {
        }

        /// <summary>The clip Play plays. Assigning it stops the clip playing (one-shot sounds go on).</summary>
        public AudioClip clip
        {
            get { return _clip; }
            set
            {
                if (ReferenceEquals(_clip, value))
                    return;
                _clip = value;
                _started = false;
            }
        }

        /// <summary>From 0 to 1; values outside are clamped.</summary>
        public float volume
        {
            get { return _volume; }
            set { _volume = Math.Max(0f, Math.Min(1f, value)); }
        }

        /// <summary>Turning loop off while the clip plays lets the current round finish.</summary>
        public bool loop
        {
            get { return _loop; }
            set
            {
                if (_loop == value)
                    return;
                bool clipPlaying = ClipPlaying(Now);
                _loop = value;
                if (!clipPlaying)
                    _started = false;
                else if (!value && _clip.length > 0f && Now > _startTime)
                    _startTime = Now - (Now - _startTime) % _clip.length;
            }
        }

        public bool mute
        {
            get { return _mute; }
            set { _mute = value; }
        }

        /// <summary>0 for a flat 2D sound, 1 for a fully positional 3D one; values outside are clamped.</summary>
        public float spatialBlend
        {
            get { return _spatialBlend; }
            set { _spatialBlend = Math.Max(0f, Math.Min(1f, value)); }
        }

        public bool isPlaying
        {
            get
            {
                if (!isActiveAndEnabled || _paused)
                    return false;
                return ClipPlaying(Now) || Now < _oneShotsEnd;
            }
        }

        // While paused the clock stands still at the moment of the pause.
        private float Now
        {
            get { return _paused ? _pausedAt : Time.time; }
        }

        private bool ClipPlaying(float now)
        {
            if (!_started || _clip == null)
                return false;
            return _loop || now < _startTime + _clip.length;
        }

        /// <summary>Plays the clip from its start.</summary>
        public void Play()
        {
            StartClip(0f);
        }

        /// <summary>Plays the clip from its start after a delay counted in samples at 44100 a second.</summary>
        public void Play(ulong delay)
        {
            StartClip(delay / (float)AudioClip.SampleRate);
        }

        private void StartClip(float delay)
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            if (_paused)
                Resume();
            _started = true;
            _startTime = Time.time + delay;
        }

        /// <summary>Plays a clip once over whatever else the source plays; clip and loop are untouched. A null clip plays nothing.</summary>
        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null)
                return;
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            _oneShotsEnd = Math.Max(_oneShotsEnd, Now + clip.length);
        }

        /// <summary>Stops the clip and every one-shot sound.</summary>
        public void Stop()
        {
            _started = false;
            _paused = false;
            _oneShotsEnd = 0f;
        }

        /// <summary>Holds everything that plays; UnPause resumes it where it was.</summary>
        public void Pause()
        {
            if (_paused || !isPlaying)
                return;
            _pausedAt = Time.time;
            _paused = true;
        }

        public void UnPause()
        {
            if (_paused)
                Resume();
        }

        private void Resume()
        {
            float held = Time.time - _pausedAt;
            _startTime += held;
            if (_oneShotsEnd > _pausedAt)
                _oneShotsEnd += held;
            _paused = false;
        }

        /// <summary>
        /// Plays a clip once at a point in the world from a new object named "One shot audio", which is destroyed when
        /// the clip ends. A null clip plays nothing.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            PlayClipAtPoint(clip, position, 1f);
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null)
                return;
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.spatialBlend = 1f;
            source.volume = volume;
            source.Play();
            Destroy(go, clip.length);
        }
    }

    /// <summary>The ears of the scene; it has nothing to set.</summary>
    public sealed class AudioListener : Behaviour
    {
        private AudioListener()
        {
        }
    }
}
