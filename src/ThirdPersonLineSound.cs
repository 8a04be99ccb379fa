/*
 * Each frame, moves an audio source to the point on the polyline through Points that the search
 * picks as nearest to the main camera. It then flattens that point onto the camera's plane and
 * scales it by HearScale. The source volume comes from the controller's Volume and the user's
 * sound flag. Distances are measured in the camera's local XY plane, ignoring depth.
 */
using UnityEngine;

public class ThirdPersonLineSound : MonoBehaviour
{
	public AudioSource Source;
	public Transform[] Points;
	private Transform _sourceTransform;
	private float _initialVolume;

	private void Awake()
	{
		_sourceTransform = Source.transform;
		// The inspector volume, used as the base that Volume multiplies each frame.
		_initialVolume = Source.volume;
	}

	private void Update()
	{
		if (Points.Length < 2)
			return;

		var sourceToHear = Camera.main;
		if (sourceToHear == null)
			return;

		var cameraTransform = sourceToHear.transform;
		var cameraPosition = cameraTransform.position;

		var point = GetClosestPointToLocal(cameraTransform);
		// Depth is dropped, so the source sits in the camera's plane; a HearScale of 0.5 halves
		// its sideways offset.
		_sourceTransform.position = cameraTransform.TransformPoint(new Vector3(point.x, point.y, 0) *
		                                                           ThirdPersonListenerController.HearScale);

		Source.volume = _initialVolume * ThirdPersonListenerController.Volume;

		Source.volume = DataStorage.User.Sound ? Source.volume : 0f;
	}

	/// <summary>
	/// Walks the segments in order and returns on the first one where the camera, as origin,
	/// projects before the segment's end, with t = dot(line, -start) / |line|². Example: segment
	/// (-2,0) to (2,0) gives t = 8 / 16 = 0.5 and point (0,0). A t below 0 returns the segment
	/// start, and if every t is 1 or more the last point is returned.
	/// </summary>
	private Vector2 GetClosestPointToLocal(Transform cameraTransform)
	{
		Vector2 prevPoint = cameraTransform.InverseTransformPoint(Points[0].position);
		
		for (var i = 1; i < Points.Length; i++)
		{
			var lineStart = prevPoint;
			Vector2 lineEnd = cameraTransform.InverseTransformPoint(Points[i].position);
			prevPoint = lineEnd;

			var line = lineEnd - lineStart;
			var a = Vector2.zero - lineStart;

			var dot = Vector2.Dot(line, a);
			var distance = (dot / Vector2.Dot(line, line));

			if (distance < 0)
				return lineStart;

			if (distance >= 0 && distance < 1)
				return lineStart + line * distance;
		}

		return prevPoint;
	}

	/// <summary>
	/// Same walk, but interpolates between world positions; used only for the gizmo.
	/// </summary>
	private Vector3 GetClosestPointToWorld(Transform cameraTransform)
	{
		Vector2 prevPoint = cameraTransform.InverseTransformPoint(Points[0].position);
		
		for (var i = 1; i < Points.Length; i++)
		{
			var lineStart = prevPoint;
			Vector2 lineEnd = cameraTransform.InverseTransformPoint(Points[i].position);
			prevPoint = lineEnd;

			var line = lineEnd - lineStart;
			var a = Vector2.zero - lineStart;

			var dot = Vector2.Dot(line, a);
			var distance = (dot / Vector2.Dot(line, line));

			if (distance < 0)
				return Points[i - 1].position;

			if (distance >= 0 && distance < 1)
				return Points[i - 1].position + (Points[i].position - Points[i - 1].position) * distance;
		}

		return Points[Points.Length - 1].position;
	}

	private void OnDrawGizmosSelected()
	{
		if (Points.Length < 2)
			return;

		Gizmos.color = Color.red;
		for (var i = 1; i < Points.Length; i++)
		{
			var lineStart = Points[i - 1].position;
			var lineEnd = Points[i].position;

			Gizmos.DrawLine(lineStart, lineEnd);
		}

		var sourceToHear = Camera.main;
		if (sourceToHear == null) return;

		var cameraTransform = sourceToHear.transform;
		var cameraPosition = cameraTransform.position;

		var point = GetClosestPointToWorld(cameraTransform);
		Gizmos.DrawLine(point, cameraPosition);
	}
}
