/*
 * Loads a sound catalogue from a JSON text asset and plays its entries through a singleton manager
 * that owns one effects source and two music sources. OnAwake creates the sources, parses the
 * catalogue and groups entries by Localization. Lookups by localization and name then play an
 * entry on the effects source, at a world position or on a caller's source, and loaded clips are
 * cached per entry. LateUpdate drives cross-fades between the two music sources and applies the
 * user's sound and music flags from DataStorage.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SFX {
	/// <summary>
	/// Wrapper needed because JsonUtility cannot parse a top-level array; the JSON root must be an
	/// object with a data array.
	/// </summary>
	[System.Serializable]
	public class SoundUnitDataCollection {
		public SoundUnitData [] data;
	}

	[System.Serializable]
	public class SoundUnitData {
		public string Name;
		public string Localization;
		public string UsageType;
		public bool isLooped;
		public string resourceName;
		public string resourcePath;

		public SoundUnitData ()
		{
			Name = string.Empty;
			Localization = string.Empty;
			UsageType = string.Empty;
			isLooped = false;
			resourceName = string.Empty;
			resourcePath = string.Empty;
		}

		/// <summary>
		/// Builds the Resources path as resourcePath/resourceName, so "SFX_Music" and "click" load
		/// "SFX_Music/click". The result is null when nothing is found there or the asset is not an
		/// AudioClip, and each call loads again.
		/// </summary>
		public AudioClip LoadClip()
		{
			AudioClip clip = Resources.Load(string.Format("{0}/{1}",resourcePath,resourceName)) as AudioClip;
			return clip;
		}

		/// <summary>
		/// A looped clip starts only when the source is idle, so on a busy source it plays nothing;
		/// a one-shot overlays whatever is playing. The clip, possibly null, is returned either way
		/// so callers can cache it.
		/// </summary>
		public AudioClip PlayClip(AudioSource _source)
		{
			
			AudioClip clip = LoadClip();
			if (clip != null)
			{
				if (isLooped)
				{
					if (!_source.isPlaying)
					{
						_source.loop = isLooped;
						_source.clip = clip;
						_source.Play();
					}	
				}
				else
				{
					_source.PlayOneShot(clip);
				}
			}
			return clip;
		}
	}

	public class SoundManager : Singleton<SoundManager> {
		public bool IsInitialized = false;
		public AudioClip [] musicClips;
		public bool refreshsoundsList;
		[SerializeField]
		private TextAsset json;
		[SerializeField] private SoundUnitData [] dataFromElseWhere;
		public AudioSource _sfxSource = null; // DataStorage sound flags [user settings for voice, effects, music]
		public AudioSource _musicSource  = null; // DataStorage sound flags [user settings for voice, effects, music]

		/// <summary>
		/// Keyed by entry reference; a clip that failed to load is stored as null and is never
		/// reloaded, so that entry stays silent on later calls.
		/// </summary>
		Dictionary<SoundUnitData, AudioClip> soundCache = new Dictionary<SoundUnitData, AudioClip> ();
		Dictionary<string, List<SoundUnitData>> localizedList = new Dictionary<string, List<SoundUnitData>> ();

		public string baseFolder = "SFX_Music";
		public float defaultMusicVolume = 0.25f;
		public float defaultSFXVolume = 0.5f;

		AudioClip tempMusicClip = null;
		AudioSource tempAudioSource = null;
		/// <summary>
		/// Both hold the user's on flags, so true means audible. They start true, so if the user's
		/// Sound flag is already true on the first update, UpdateSoundSettings sees no change and
		/// leaves the effects mute as it is.
		/// </summary>
		private bool muteSFXState = true;
		private bool muteMusicState = true;

		public bool sfx_mute_state {
			get {
				return !muteSFXState;
			}

		}

		public bool music_mute_state {
			get {
				return ! muteMusicState;
			}
		}

		public bool IsPlayingSFX
		{
		    get
		    {
		        return _sfxSource.isPlaying;
		    }
		}

		private AudioSource currentSilent = null;
		private AudioSource currentPlaying = null;
		float volumeVel = 0f;
		float vR = 0f;


		/// <summary>
		/// Fades the incoming source towards defaultMusicVolume and the outgoing one towards zero
		/// by a fraction of deltaTime each frame: at 50 fps the first step raises 0 to 0.25 * 0.02
		/// = 0.005, and later steps shrink as the target nears.
		/// </summary>
		private void LateUpdate()
		{
			if (currentPlaying != null && currentSilent != null)
			{
				currentSilent.mute = currentPlaying.mute;
				currentSilent.volume = Mathf.Lerp(currentSilent.volume, defaultMusicVolume, Time.deltaTime);
				currentPlaying.volume = Mathf.Lerp(currentPlaying.volume, 0, Time.deltaTime);

				if (currentPlaying.volume <= 0.001f && currentSilent.volume >= defaultMusicVolume)
				{
					currentPlaying.volume = 0;
					currentSilent.volume = defaultMusicVolume;
					currentPlaying = null;
					currentSilent = null;
				}
			}

			UpdateSoundSettings();
		}

		/// <summary>
		/// tempAudioSource is created whenever it is missing, whether or not _musicSource is
		/// assigned in the inspector.
		/// </summary>
		public void InitializeAudiosources()
		{
			if (_musicSource == null)
			{
				_musicSource = gameObject.AddComponent<AudioSource>();
			}

			if (tempAudioSource == null)
				tempAudioSource = gameObject.AddComponent<AudioSource>();

			if (_sfxSource == null)
				_sfxSource = gameObject.AddComponent<AudioSource>();

			ResetVolumeToDefaults();
			tempAudioSource.volume = 0f;

			UpdateSoundSettings();
		}

		/// <summary>
		/// Does nothing until DataStorage.User exists. The effects mute changes only when the
		/// user's Sound flag changes, and SetMuteState then spreads it through the scene; the music
		/// mute is reapplied every frame.
		/// </summary>
		private void UpdateSoundSettings()
		{
			if (DataStorage.User == null)
				return;
			
			if (muteSFXState != DataStorage.User.Sound)
			{
				_sfxSource.mute = !DataStorage.User.Sound;
				muteSFXState = DataStorage.User.Sound;
				SetMuteState(_sfxSource.mute);
			}

			// do always
			_musicSource.mute = !DataStorage.User.Music;
			tempAudioSource.mute = !DataStorage.User.Music;
			muteMusicState = DataStorage.User.Music;
		}

		/// <summary>
		/// The quieter music source counts as silent; on equal volumes _musicSource counts as
		/// silent and tempAudioSource as playing.
		/// </summary>
		AudioSource silentSource()
		{
			return _musicSource.volume > tempAudioSource.volume ? tempAudioSource : _musicSource;
		}

		AudioSource currentPlayingMusicsource()
		{
			return _musicSource.volume > tempAudioSource.volume ? _musicSource : tempAudioSource;
		}

		private void ResetVolumeToDefaults()
		{
			_musicSource.volume = defaultMusicVolume;
			_sfxSource.volume = defaultSFXVolume;
		}

		/// <summary>
		/// Covers every AudioSource in the scene, _sfxSource and temporary sources included, except
		/// the two music sources, whose mute UpdateSoundSettings sets.
		/// </summary>
		public void SetMuteState(bool mute)
		{
			List<AudioSource> allAS = FindObjectsOfType<AudioSource>().ToList();
			foreach(AudioSource _as in allAS)
			{
				if(_as != _musicSource && _as != tempAudioSource)
					_as.mute = mute;
			}
		}

		/// <summary>
		/// Starts the clip at volume zero on the quieter source and leaves the fade to LateUpdate.
		/// After defaults the first call fades in tempAudioSource; once a fade completes the
		/// sources have swapped roles, so successive calls alternate between them.
		/// </summary>
		public void PlayMusic(AudioClip clip, bool isLoop)
		{
			currentPlaying = currentPlayingMusicsource();
			currentSilent = silentSource();
			currentSilent.loop = isLoop;
			currentSilent.clip = clip;
			currentSilent.volume = 0;
			currentSilent.Play();
			currentPlaying = currentPlayingMusicsource();
			currentSilent  = silentSource();
				
		}

		public void PlayMusic(int id, bool isLooped)
		{
			if (_musicSource == null)
			{
				Debug.Log ("SoundManager.cs -> Music audio source not found! Please define it in inspector ");
				return;
			}
			
			if(musicClips != null && musicClips.Length > 0 && id < musicClips.Length && id >= 0)
			{
				PlayMusic (musicClips[id], isLooped);
			}
			else
			{
				Debug.Log ("SoundManager.cs -> out of bounds or empty array for music clips. Check inspector!");
			}
		}

		public void GenerateJSON()
		{
			if (refreshsoundsList) {

			} else {
				Debug.Log ("Using pregenerated sound list");
			}
				

		}

		/// <summary>
		/// IsInitialized stops a second call from parsing again and adding every entry to
		/// localizedList a second time.
		/// </summary>
		public override void OnAwake() {
			if (!IsInitialized) {
				InitializeAudiosources ();
				GenerateJSON ();
				SoundUnitDataCollection wrapper = JsonUtility.FromJson<SoundUnitDataCollection> (json.text);
				dataFromElseWhere = wrapper.data;
				foreach (SoundUnitData s in dataFromElseWhere) {
					if (!string.IsNullOrEmpty (s.Localization)) {
						if (localizedList.ContainsKey (s.Localization)) {
							localizedList [s.Localization].Add (s);
						} else {
							List<SoundUnitData> t = new List<SoundUnitData>();
							t.Add (s);
							localizedList.Add (s.Localization, t);
						}
					}
				}
				IsInitialized = true;
			}
		}

		/// <summary>
		/// A known localization limits the search to its group, and a name missing there returns
		/// null with no fallback. Otherwise the whole catalogue, localized entries included, is
		/// searched and the first entry with that Name wins.
		/// </summary>
		public SoundUnitData getSoundData(string localization,string soundName)
		{
			SoundUnitData data = null;
			if (!string.IsNullOrEmpty (localization) && localizedList.ContainsKey (localization)) {
				data = localizedList [localization].Find (t => t.Name == soundName);
			} else {
				data = dataFromElseWhere.ToList ().Find (t => t.Name == soundName);
			}
			return data;
		}

		public void PlaySound(string localization, string soundName)
		{
			var data = getSoundData(localization, soundName);

			PlaySoundData(data);
		}

		public void PlaySound(Transform t, string localization, string soundName, float volume)
		{
			var data = getSoundData(localization, soundName);
			PlaySoundDataAt(data, t, volume);
		}

		/// <summary>
		/// Plays via PlayClipAtPoint at t's position rather than through _sfxSource, with volume 0
		/// when effects are off; the first call for an entry loads and caches its clip.
		/// </summary>
		public void PlaySoundDataAt(SoundUnitData data, Transform t, float volume)
		{
			float vol = muteSFXState ? volume : 0f;
			if (data != null && soundCache.ContainsKey(data))
			{
				AudioClip clip = soundCache [data];
				if (clip != null) {
					Debug.Log (">>> Play from soundCache clip ");
					AudioSource.PlayClipAtPoint (soundCache [data], t.position, vol);
				}
			}
			else if (data != null) {
				Debug.Log (">>> Loading clip from resources to play sounds");
				AudioClip clip = data.LoadClip ();
				if (clip != null)
					AudioSource.PlayClipAtPoint(clip, t.position, vol);
				soundCache.Add (data, clip);
			} else {
				Debug.Log ("SOUND MANAGER ERROR : no sound in database");
			}
					
		}

		/// <summary>
		/// Cached entries go through PlaySfxClip, which moves to a temporary source when _sfxSource
		/// is busy. An uncached entry goes through SoundUnitData.PlayClip, where a looped entry on
		/// a busy source plays nothing.
		/// </summary>
		public void PlaySoundData(SoundUnitData data)
		{
			if (data != null && soundCache.ContainsKey (data)) {
				AudioClip clip = soundCache [data];
				if (clip != null) {
					PlaySfxClip (soundCache [data], _sfxSource, data.isLooped);
				}
			} else {
				if (data != null) {

					_sfxSource.mute = muteSFXState ? false : true;
					if (!_sfxSource.isPlaying)
						_sfxSource.loop = data.isLooped;
					AudioClip clip = data.PlayClip (_sfxSource);

					soundCache.Add (data, clip);
				} else {
					Debug.Log ("> SOUND MANAGER ERROR : no sound in database");
				}
			}
		}

		public bool HasAudioSource()
		{
			return GetComponentsInChildren<AudioSource>().Any(t => t.isPlaying == false);
		}

		/// <summary>
		/// A timeAlive of zero or less schedules no destruction, so the new child stays until it is
		/// removed elsewhere.
		/// </summary>
		public AudioSource createTemporaryAudioSource(Transform parentTransform, float timeAlive)
		{
			var newGO = new GameObject("temporary_source");
			newGO.transform.SetParent(parentTransform);
		    AudioSource source = newGO.AddComponent<AudioSource>();
			if (timeAlive > 0) Destroy(newGO, timeAlive);

			return source;
		}

		
		/// <summary>
		/// Uses the caller's source and reloads the clip on every call, without reading or filling
		/// the cache.
		/// </summary>
		public void PlaySound(AudioSource source, string localization ,string soundName)
		{
			SoundUnitData data = getSoundData (localization, soundName);
			if (data != null) {
				AudioClip clip = data.PlayClip(source);
			}
			else
			{
				Debug.Log ("SOUND MANAGER ERROR : no sound in database");
			}
		}

		public void PauseMusic()
		{
			if (_musicSource.isPlaying)
			{
				_musicSource.Pause();
			}
		}

		public void ContinueMusic()
		{
			_musicSource.UnPause();
		}
		
		public void StopSfxSound()
		{
			if (_sfxSource.isPlaying)
			{
				_sfxSource.Stop();
				_sfxSource.volume = 1f;
			}
		}

		public void PlaySfxClip(AudioClip clip, bool isLooped)
		{
			PlaySfxClip(clip, _sfxSource, isLooped);
		}

		/// <summary>
		/// An idle source takes the clip. A busy one hands it to a new child of the manager, which
		/// is destroyed after clip.length for one-shots and kept with no time limit for loops;
		/// loops also copy the volume.
		/// </summary>
		public void PlaySfxClip(AudioClip clip, AudioSource _source, bool isLooped)
		{
			// Overrides any mute set by the caller with the user's effects flag.
			_source.mute = muteSFXState ? false : true;

			if (clip != null)
			{
				if (isLooped)
				{
					if (!_source.isPlaying)
					{
						_source.loop = isLooped;
						_source.clip = clip;
						_source.Play();
					}
					else
					{
						AudioSource newSource = createTemporaryAudioSource(transform, 0f);
						
						newSource.loop = isLooped;
						newSource.mute = _source.mute;
						newSource.volume = _source.volume;
						
						
						newSource.clip = clip;
						newSource.Play();
					}
				}
				
				else
				{
					if (!_source.isPlaying)
					{
						_source.PlayOneShot(clip);
					
					}
					else
					{
						AudioSource newSource = createTemporaryAudioSource(transform, clip.length);
						newSource.mute = _source.mute;
						newSource.PlayOneShot(clip);
					}
				}
			}
		}

		public static bool IsSFXPlaying()
		{
		    if (instance != null)
		    {
		        return instance.IsPlayingSFX;
		    }

		    return false;
		}

		public static void PlayBackgroundMusic(int id, bool isLooped)
		{
			if (instance != null)
			{
				instance.PlayMusic(id, isLooped);
			}
		}

		public static void PlaySoundClip(string localization, string name_clip)
		{
			if (instance != null) instance.PlaySound(localization, name_clip);
		}
		
	}
}
