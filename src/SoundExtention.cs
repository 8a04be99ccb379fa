/*
 * Extension methods on GameObject and Transform that forward play requests to
 * SoundManager.instance, and most do nothing when no manager exists. Overloads without an explicit
 * source use, or add, an AudioSource on the target object. The volume overloads play at the
 * object's position through PlaySoundDataAt. IsSoundPlaying reports false for objects with no
 * AudioSource.
 */
using UnityEngine;
using SFX;

public static class SoundExtention
{
	/// <summary>
	/// The target object is ignored; only the given source is used.
	/// </summary>
	public static void PlaySound(this GameObject go, AudioClip clip, AudioSource _source, bool isLooped)
	{
		if (SoundManager.instance != null)
			SoundManager.instance.PlaySfxClip (clip, _source, isLooped);
	}
	public static void PlaySound(this Transform go, AudioClip clip, AudioSource _source, bool isLooped)
	{
		if (SoundManager.instance != null)
			SoundManager.instance.PlaySfxClip (clip, _source, isLooped);
	}

	public static void PlaySound(this GameObject go,AudioSource source, string localization, string soundName)
	{
		if (SoundManager.instance != null)
			SoundManager.instance.PlaySound (source, localization, soundName);
	}

	public static void PlaySound(this Transform go,AudioSource source, string localization, string soundName)
	{
		if (SoundManager.instance != null)
			SoundManager.instance.PlaySound (source, localization, soundName);
	}

	/// <summary>
	/// Adds an AudioSource to the object on first use even when no manager exists; PlaySfxClip then
	/// overwrites the mute set here from the same flag.
	/// </summary>
	public static void PlaySound(this GameObject go, AudioClip clip, bool isLooped)
	{
		AudioSource soundsource = go.GetComponent<AudioSource>();
		if (soundsource == null)
		{
			soundsource = go.AddComponent<AudioSource>();
		}

		if (SoundManager.instance != null)
		{
			soundsource.mute = SoundManager.instance.sfx_mute_state;
			SoundManager.instance.PlaySfxClip(clip, soundsource, isLooped);
		}
	}


	public static void PlaySound(this Transform go, AudioClip clip, bool isLooped)
	{
		AudioSource soundsource = go.GetComponent<AudioSource>();
		if (soundsource == null)
		{
			soundsource = go.gameObject.AddComponent<AudioSource>();
		}

		if (SoundManager.instance != null)
		{
			soundsource.mute = SoundManager.instance.sfx_mute_state;
			SoundManager.instance.PlaySfxClip(clip, soundsource, isLooped);
		}
	}

	/// <summary>
	/// Same as the clip overload, but looks the sound up by localization and name and loads the
	/// clip on every call.
	/// </summary>
	public static void PlaySound(this GameObject go, string localization, string soundName)
	{
		AudioSource source = go.GetComponent<AudioSource>();
		if (source == null)
		{
			source = go.AddComponent<AudioSource>();
		}
		if (SoundManager.instance != null)
		{
			source.mute = SoundManager.instance.sfx_mute_state;
			SoundManager.instance.PlaySound(source, localization, soundName);
		}
	}

	public static void PlaySound(this Transform go, string localization, string soundName)
	{
		AudioSource source = go.GetComponent<AudioSource>();
		if (source == null)
		{
			source = go.gameObject.AddComponent<AudioSource>();
		}
		if (SoundManager.instance != null)
		{
			source.mute = SoundManager.instance.sfx_mute_state;
			SoundManager.instance.PlaySound(source, localization, soundName);
		}
	}


	/// <summary>
	/// Requires a SoundManager instance. The lookup here only skips unknown names, and PlaySound
	/// repeats it.
	/// </summary>
	public static void PlaySound(this Transform go, string localization, string soundName, float volume)
	{
		SoundUnitData data = SoundManager.instance.getSoundData (localization, soundName);
		if (data != null) {
			SoundManager.instance.PlaySound (go, localization, soundName, volume);
		}

	}

	public static void PlaySound(this GameObject go, string localization, string soundName, float volume)
	{
		SoundUnitData data = SoundManager.instance.getSoundData (localization, soundName);
		if (data != null) {
			SoundManager.instance.PlaySound (go.transform, localization, soundName, volume);
		}
	}


	/// <summary>
	/// Checks only the first AudioSource found on the object.
	/// </summary>
	public static bool IsSoundPlaying(this GameObject go)
	{
		AudioSource _source = go.GetComponent<AudioSource>();
		if (_source == null) return false;
		return _source.isPlaying;
	}

	public static bool IsSoundPlaying(this Transform go)
	{
		AudioSource _source = go.gameObject.GetComponent<AudioSource>();
		if (_source == null) return false;
		return _source.isPlaying;
	}

}
