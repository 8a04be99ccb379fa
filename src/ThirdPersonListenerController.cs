/*
 * Each frame normalises camera zoom to 0..1 (Zoom 20 between 10 and 30 gives 0.5) and publishes
 * the curve-derived HearScale and Volume as statics for the ThirdPerson sound components.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class ThirdPersonListenerController : MonoBehaviour
{
	public static float HearScale;
	public static float Volume;
	
	[SerializeField]
	CameraZoom _cameraZoom;
	
	public AudioListener AudioListener;
	public AnimationCurve HearDistanceCurve;
	public AnimationCurve VolumeCurve;

	private void Update()
	{
		float zoomValue = (_cameraZoom.Zoom - _cameraZoom.MinZoom) / (_cameraZoom.MaxZoom - _cameraZoom.MinZoom);
		HearScale = HearDistanceCurve.Evaluate(zoomValue);
		Volume = VolumeCurve.Evaluate(zoomValue);
	}
}
