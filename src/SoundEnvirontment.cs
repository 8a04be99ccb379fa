/*
 * Hides the _sounds object at startup and, after a 0.2 second delay, activates it every frame
 * while the active scene is named "farm".
 */
using UnityEngine;
using UnityEngine.SceneManagement;

class SoundEnvirontment : MonoBehaviour {

	[SerializeField]
	private GameObject _sounds;
	private float _waitTimer;

	private void Awake()
	{
		_sounds.SetActive(false);
		_waitTimer = 0.2f;
	}

	private void Update()
	{
		if (_waitTimer > 0)
		{
			_waitTimer -= Time.deltaTime;
			return;
		}

		if (SceneManager.GetActiveScene().name == "farm")
		{
			_sounds.SetActive(true);
		}
	}
}
