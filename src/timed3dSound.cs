using UnityEngine;
using System.Collections;

/// <summary>
/// Plays one clip as fully 3D sound, repeating every delay seconds for as long as the object lives.
/// </summary>
public class timed3dSound : MonoBehaviour
{
	[SerializeField] private AudioSource source;
	[SerializeField] private AudioClip clipName;


	public float delay = 0.5f;

	void Start() {
		// A spatial blend of 1 makes the source fully 3D.
		if (source != null)
			source.spatialBlend = 1;

		StartCoroutine (C_PlaySound());
	}

	void Update() {
	}

	IEnumerator C_PlaySound() {
		Debug.Log ("=>Start timed sound play");
		// The loop has no exit; it ends only when the coroutine is stopped or the object is
		// deactivated or destroyed.
		while (true) {
			source.PlayOneShot (clipName);
			yield return new WaitForSeconds (delay);
		}
	}
}
