/*
 * Moves a camera over a bounded area and changes its zoom, which is the orthographic size or the
 * field of view depending on the camera type. Update runs the per-frame pipeline in order: pinch
 * zoom, then wheel zoom, then, when at most one touch is active, it eases zoom back into the soft
 * range, applies panning, pushes the view back inside the limit collider and advances any timed
 * MoveCamera animation. Position is kept in static fields, so a later instance's Awake restores
 * the last position, and zoom is copied into GameState when that component exists.
 */
using theGame;
using UnityEngine;
using UnityEngine.Events;

internal class CameraZoom : ExtMonoBeh
{
	public static CameraZoom Instance{ get; private set; }

	void Awake()
	{
		Instance = this;
		_camera = GetComponent<Camera>();
		_self = transform;
		Enabled = true;
		if(_camera.orthographic)
			_camera.orthographicSize = NormZoom;
		else
			_camera.fieldOfView = NormZoom;
		Visible = false;
		// The cache is static, so this restores the position left by an earlier instance.
		if(_isCache)
			_self.position = _cachePos;
		if (theGame.TheGame.GetComponent<GameState>() != null)
		{
			_gameState = theGame.TheGame.GetComponent<GameState>();
			// A saved zoom replaces NormZoom and is clamped by the Zoom setter.
			Zoom = _gameState.FarmCameraZoom;
		}
	}
	
	public bool Enabled{ get; set; }

	void Cache()
	{
		_isCache = true;
		_cachePos = _self.position;
	}


	
	public void SetLimit(Collider limit)
	{
		_limit = limit;
	}
	
	public void SetDrag(Vector3 delta)
	{
		//drag camera
		_dragDelta = Enabled ? delta : Vector3.zero;
		_dragDelta.y = 0;
		// OnDrag fires only when the pan length exceeds about 0.316, since the squared length must
		// exceed 0.1.
		if(_dragDelta.sqrMagnitude > 0.1f)
			if (OnDrag != null)
				OnDrag();
	}

	public void SetMove(Vector3 delta)
	{
		// Stores a distance that Update applies gradually instead of all at once.
		_moveDelta = delta;
		_moveDelta.y = 0;
	}

	public void Update()
	{
		if(!Enabled)
			return;
		var IsMultiTouch = Input.touchSupported && Input.touches.Length > 1;
		if (IsMultiTouch)
		{
			if (Input.GetTouch(0).phase == TouchPhase.Moved)
			{
				if (Input.GetTouch(1).phase == TouchPhase.Moved)
				{
					var diff = (Input.touches[0].rawPosition - Input.touches[1].rawPosition);
					float mag =diff.magnitude;
					var dir = diff.normalized;
					// These are each finger's frame movement projected onto the line between the
					// two fingers, so only movement along that line adds speed.
					var vp0 = dir * Vector2.Dot(Input.touches[0].deltaPosition, diff) / mag;
					var vp1 = dir * Vector2.Dot(Input.touches[1].deltaPosition, diff) / mag;

					var startdist = (Input.GetTouch(0).position - Input.GetTouch(1).position).magnitude;
					
					var prevDist = (Input.GetTouch(0).position - Input.GetTouch(0).deltaPosition - (Input.GetTouch(1).position- Input.GetTouch(1).deltaPosition)).magnitude;
					// The fingers are closing when the current distance is shorter than last
					// frame's, and that raises the zoom value, which zooms out.
					var IsSummurize = startdist < prevDist;

					
					// With the default values, 0.01 * (680 - 500) = 1.8 per pixel, so two fingers
					// each moving 5 px along the line give a speed of 18.
					float speed = 0.01f * (MinZoom - NormZoom) *(vp0.magnitude+vp1.magnitude);

					

					var checkOrt = (Input.GetTouch(0).deltaPosition + Input.GetTouch(1).deltaPosition).sqrMagnitude;

					var m1 = Input.GetTouch(0).deltaPosition.sqrMagnitude >
					         Input.GetTouch(1).deltaPosition.sqrMagnitude
						? Input.GetTouch(0).deltaPosition.sqrMagnitude
						: Input.GetTouch(1).deltaPosition.sqrMagnitude;
					
					// Fingers moving opposite ways are a pinch, and fingers moving the same way
					// are a pan. For deltas (5,0) and (-5,0), 0 < 37.5 and the camera zooms; for
					// (5,0) and (5,0), 100 > 37.5 and it does not.
					if (checkOrt < m1 * 1.5f)
					{
						if(_camera.orthographic)
						{
							
							if (IsSummurize)
								_camera.orthographicSize += speed;
							else
								_camera.orthographicSize -= speed;
						}
						else
						{
							if (IsSummurize)
								_camera.fieldOfView += speed;
							else
								_camera.fieldOfView -= speed;
						}

					}
				}
			}
		}
		// Each wheel step changes zoom by (680 - 500) / 6 = 30 with the defaults, and scrolling up
		// lowers the value. This assignment runs every frame, so the hard clamp and the GameState
		// write also run every frame.
		if(_camera.orthographic)
			Zoom = _camera.orthographicSize - Input.mouseScrollDelta.y * (MinZoom - NormZoom) / 6;
		else
			Zoom = _camera.fieldOfView - Input.mouseScrollDelta.y * (MinZoom - NormZoom)/6;
		//return
		if (Input.touches.Length <= 1)
		{
			// Outside the soft range of MaxZoom to MinZoom (320 to 680 by default), zoom drifts
			// back by ZoomingReturnSpeed each frame, but only when a pinch is not active.
			if(Zoom > MinZoom)
				Zoom -= ZoomingReturnSpeed;
			if(Zoom < MaxZoom)
				Zoom += ZoomingReturnSpeed;
			if (_moveDelta.sqrMagnitude > 0.05f)
			{
				// Each frame takes a fraction of 3 * deltaTime of the remaining move, which gives
				// an ease-out, and snaps the remainder to zero once it is small.
				_dragDelta = Vector3.Lerp(Vector3.zero, _moveDelta, 3f*Time.deltaTime);
				_moveDelta -= _dragDelta;
				if(_moveDelta.sqrMagnitude < 0.1f)
					_moveDelta = Vector3.zero;
			}
			var cachedPos = _self.position;
			cachedPos += _dragDelta;
			_self.position = cachedPos;
			Cache();
			// The step for the limit correction is a tenth of this frame's pan length, and never
			// less than 0.1.
			float drag_delta = Mathf.Max(0.1f * _dragDelta.magnitude,0.1f);
			_dragDelta = Vector2.zero;
			
			//check limit
			if (_limit != null)
			{
				// Rays go through the top-left, top-right, top-centre and bottom-centre of the
				// screen. For each ray that misses the limit, the camera is stepped along the
				// given axis.
				CheckLimit(new Vector2(0, Screen.height), drag_delta * new Vector3(1, 0, 0));
				CheckLimit(new Vector2(Screen.width, Screen.height), drag_delta * new Vector3(-1, 0, 0));
				CheckLimit(new Vector2(Screen.width * 0.5f, Screen.height), drag_delta * new Vector3(0, 0, -1));
				CheckLimit(new Vector2(Screen.width * 0.5f, 0), drag_delta * new Vector3(0, 0, 1));
			}
			MoveCameraUpdate();
		}
	}

	/// <summary>
	/// Moves position and zoom linearly from the saved values to the target values. For example,
	/// with a duration of 1, after 0.25 s both are 25% of the way. After the time runs out, both
	/// snap exactly to the target.
	/// </summary>
	void MoveCameraUpdate()
	{
		if(!_isMoveCamera)
			return;
		_moveTime += Time.deltaTime;
		if (_moveTime > _moveTimeDuration)
		{
			_moveTime = _moveTimeDuration;
			_isMoveCamera = false;
			Pos = _movePosition;
			Zoom = _moveZoom;
		}
		else
		{
			Instance.Pos = Vector3.Lerp(_savePosition, _movePosition, _moveTime / _moveTimeDuration);
			Instance.Zoom = Mathf.Lerp(_saveZoom, _moveZoom, _moveTime / _moveTimeDuration);
		}
	}

	/// <summary>
	/// Only starts the animation, and MoveCameraUpdate advances it during Update when at most one
	/// touch is active. With a duration of 0, the first later frame with a nonzero deltaTime snaps
	/// straight to the target.
	/// </summary>
	public void MoveCamera(Vector3 pos, float zoom, float timeDuration = 1)
	{
		_isMoveCamera = true;
		_savePosition = Pos;
		_saveZoom = Zoom;
		_movePosition = pos;
		_moveZoom = zoom;
		_moveTime = 0;
		_moveTimeDuration = timeDuration;
	}

	/// <summary>
	/// Returns the vector from the point where the screen-centre ray hits the limit to the camera,
	/// or zero when the ray misses. SetLimit must have been called first.
	/// </summary>
	public Vector3 Dir()
	{
		var ray = _camera.ScreenPointToRay(new Vector2(Screen.width * 0.5f, Screen.height * 0.5f));
		RaycastHit hit;
		if (_limit.Raycast(ray, out hit, 1000))
		{
			Debug.Log(hit.point);
			return _self.position - hit.point;
		}
		return Vector3.zero;
	}
	
	/// <summary>
	/// The loop takes at most 11 steps (i from 0 to 10), and each step re-casts the ray with a
	/// reach of 1000.
	/// </summary>
	void CheckLimit(Vector2 side, Vector3 delta)
	{
		var cachedPos = _self.position;
		var ray = _camera.ScreenPointToRay(side);
		RaycastHit hit;
		int i = 0;
		while (!_limit.Raycast(ray, out hit, 1000))
		{
			if(i>10)
				break;
			cachedPos += delta;
			_self.position = cachedPos;
			Cache();
			ray = _camera.ScreenPointToRay(side);
			i++;
		}
	}


	public float Zoom
	{
		get
		{
			return _camera.orthographic ? _camera.orthographicSize : _camera.fieldOfView;
		}
		set
		{
			// GameState receives the value as passed, before it is clamped to MaxCritZoom through
			// MinCritZoom (250 to 750).
			if(_gameState!=null)
				_gameState.FarmCameraZoom = value;
			if (_camera.orthographic)
			{
				_camera.orthographicSize = value;
				_camera.orthographicSize = Mathf.Clamp(_camera.orthographicSize, MaxCritZoom, MinCritZoom);
			}
			else
			{
				_camera.fieldOfView = value;
				_camera.fieldOfView = Mathf.Clamp(_camera.fieldOfView, MaxCritZoom, MinCritZoom);
			}
		}
	}

	public Vector3 Pos
	{
		get { return _self.position; }
		// Every position write also updates the static cache.
		set {_self.position = value;		Cache(); }
	}

	public Camera Camera
	{
		get { return _camera; }
	}

	
	/// <summary>
	/// Larger values show a wider view. Zoom rests at 500, drifts back into the soft range of 320
	/// to 680, and is clamped to the hard range of 250 to 750.
	/// </summary>
	public int MaxZoom = 320;
	public int NormZoom = 500;
	public int MinZoom = 680;
	public int MaxCritZoom = 250;
	public int MinCritZoom = 750;
	public float ZoomingReturnSpeed = 0.05f;
	
	private static bool _isCache;
	private static Vector3 _cachePos;
	private Camera _camera;
	private Transform _self;
	private Collider _limit;
	private Vector3 _dragDelta;
	private Vector3 _moveDelta;
	public UnityEngine.Events.UnityAction OnDrag;

	private GameState _gameState;
	private bool _isMoveCamera;
	private float _moveTime;
	private float _moveTimeDuration;
	private float _saveZoom;
	private float _moveZoom;
	private Vector3 _savePosition;
	private Vector3 _movePosition;


}
