/*
 * Each frame, moves an audio source to this object's position as seen from the main camera,
 * flattened onto the camera's plane and scaled by HearScale. Its volume is scaled by the shared
 * Volume and set to zero when the user's sound is off.
 */
using UnityEngine;

public class ThirdPersonSound : MonoBehaviour
{
	public AudioSource Source;
	private Transform _sourceTransform;
	private float _initialVolume;

	private void Awake()
	{
		_sourceTransform = Source.transform;
		_initialVolume = Source.volume;
	}

	private void Update()
	{
		var sourceToHear = Camera.main;
		var cameraTransform = sourceToHear.transform;

		var itemPosition = cameraTransform.InverseTransformPoint(transform.position);
		_sourceTransform.position = cameraTransform.TransformPoint(new Vector3(itemPosition.x, itemPosition.y, 0) *
		                                                           ThirdPersonListenerController.HearScale);

		Source.volume = _initialVolume * ThirdPersonListenerController.Volume;

		Source.volume = (DataStorage.User.Sound) ? Source.volume : 0f;
	}
}
