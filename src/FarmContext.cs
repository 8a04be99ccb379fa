/*
 * Runs the farm screen. It registers itself as the current screen manager, places the user's saved
 * things on the grid, times the new-season and offer popups, and turns pointer input into presses,
 * clicks, long presses, object moves, seeding and camera drags. Update reads the button state each
 * frame and calls ProcessTouch with Down, Move or Up. ProcessTouch casts the pointer onto the
 * ground collider and keeps the pressed object, drag flag, hold time and last grid cell in fields
 * shared across frames, while TouchMapObj decides which object a ray picks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using utils;

internal class FarmContext : ScreenManager
{
	[SerializeField]
	private Collider _ground;

	[SerializeField]
	private FarmGrid _grid;

	[SerializeField]
	private BoatView _boat;

	[SerializeField]
	private GameObject _farmScene;

	[SerializeField]
	private CameraZoom _camera;

	private MapObjView _mapObj;

	private Vector3 _downPos;

	private Vector3 _lastMousePos;

	private Location _lastGridPos;

	private TouchMode _touchMode;

	private FarmWnd _farmWnd;

	private bool _showNewSeasonWindow = true;

	private bool _isCamDrag;

	private float _downTime;

	private bool _isInitMousePosition;

	private float _showNewSeasonTimer;

	private float _showOfferTimer;

	private MapObjView prev;

	public static FarmGrid Grid { get; private set; }

	public static FarmWnd FarmVision { get; private set; }

	public static DbMapObjAvatar MoveObj { get; set; }

	public static bool ThingsMoveDisabled;

	public static GameObject FarmScene { get; private set; }

	/// <summary>
	/// Reads the field through CurManager, so it works only while the current manager is a
	/// FarmContext; Boat below works the same way.
	/// </summary>
	public static Collider Ground
	{
		get
		{
			return ((FarmContext)CurManager)._ground;
		}
	}

	private void Awake()
	{
		ScreenManager.CurManager = this;
		Grid = _grid;
		FarmScene = _farmScene;
		TimersManager.RemoveAll();
		if (theGame.TheGame.Inited)
		{
			// This switch runs before _farmWnd is assigned, which is why OnSwitchScreen checks it
			// for null. A pending StartupScreen is shown once and then cleared.
			SwitchScreen("farm");
			FarmVision = (_farmWnd = GetScreen<FarmWnd>());
			if (!string.IsNullOrEmpty(StartupScreen))
			{
				SwitchScreen(StartupScreen);
				StartupScreen = string.Empty;
			}
			if (theGame.TheGame.Instance.gameObject.GetComponent<theGame.OffersTimer>() == null)
			{
				theGame.TheGame.AddComponent<theGame.OffersTimer>();
			}
		}
	}

	private void OnEnable()
	{
		ScreenManager.CurManager = this;
	}

	private void Start()
	{
		LoadContent();
		_camera.SetLimit(_ground);
		SFX.SoundManager.PlayBackgroundMusic(0, true);
	}

	private void Update()
	{
		if (CameraZoom.Instance != null && CameraZoom.Instance.Visible)
		{
			// The drag threshold scales with screen width: a width of 1080 pixels gives 21, which
			// is later used to tell a camera drag from a tap.
			EventSystem.current.pixelDragThreshold = UnityEngine.Screen.width / 50;
		}
		if (_showNewSeasonWindow)
		{
			_showNewSeasonTimer += Time.deltaTime;
			if (_showNewSeasonTimer > 5f)
			{
				_showNewSeasonTimer = 0f;
				_showNewSeasonWindow = false;
				NewSeasonWindowWnd.ShowWindow();
			}
		}
		if (!DataStorage.User.ShowedPopups["offer_window"])
		{
			_showOfferTimer += Time.deltaTime;
			// After 9 s, the offer popup also needs tutorial phase 0, a single loaded scene and at
			// least one unused offer.
			if (_showOfferTimer > 9f && DataStorage.User.TutorPos.Phase == 0 && DataStorage.User.UsedOffers.Count > 0 && DataStorage.User.UsedOffers.FindAll((bool x) => !x).Count > 0 && SceneManager.sceneCount == 1)
			{
				List<DbOffers> availOffers = DataStorage.Offers.FindAll((DbOffers x) => x.IsAvailable);
				List<DbOffers> availAmongUnused = new List<DbOffers>();
				// UsedOffers is indexed with the offer's position in DataStorage.Offers.
				for (int j = 0; j < availOffers.Count; j++)
				{
					if (!DataStorage.User.UsedOffers[DataStorage.Offers.IndexOf(availOffers[j])])
					{
						availAmongUnused.Add(availOffers[j]);
					}
				}
				// Only the first maxShowedOffers of the available unused offers can be picked.
				// With 5 unused offers and a limit of 3, Random.Range(0, 3) picks index 0, 1 or 2.
				int j2 = availAmongUnused.Count;
				if (availAmongUnused.Count > DataStorage.maxShowedOffers)
				{
					j2 = DataStorage.maxShowedOffers;
				}
				if (availAmongUnused.Count > 0)
				{
					DbOffers offer = availAmongUnused[UnityEngine.Random.Range(0, j2)];
					int offerIndx = DataStorage.Offers.FindIndex((DbOffers x) => x == offer);
					if (!DataStorage.User.UsedOffers[offerIndx])
					{
						ScreenManager.CurManager.SwitchScreen("offer_window");
						ScreenManager.CurManager.GetScreen<OffersWnd>().SetOffer(offer);
						_showOfferTimer = 0f;
						DataStorage.User.ShowedPopups["offer_window"] = true;
					}
				}
			}
		}
		// In this mode, a held button with no recorded press still produces a Down first, so
		// ProcessTouch sees Down before Move.
		if (_farmWnd.IsTouch)
		{
			if (Input.GetMouseButtonDown(0))
			{
				_downPos = Input.mousePosition;
				_lastMousePos = Input.mousePosition;
				_isInitMousePosition = true;
				ProcessTouch(TouchMode.Down);
			}
			else if (Input.GetMouseButton(0))
			{
				if (!_isInitMousePosition)
				{
					_downPos = Input.mousePosition;
					_lastMousePos = Input.mousePosition;
					_isInitMousePosition = true;
					ProcessTouch(TouchMode.Down);
				}
				ProcessTouch(TouchMode.Move);
			}
			else
			{
				StopGathering();
				_touchMode = TouchMode.None;
			}
		}
		else if (_touchMode != TouchMode.Down && Input.GetMouseButtonUp(0))
		{
			StopGathering();
			ProcessTouch(TouchMode.Up);
			_touchMode = TouchMode.None;
		}
		else if (_isCamDrag && Input.GetMouseButton(0))
		{
			ProcessTouch(TouchMode.Move);
		}
		else if (_mapObj != null && !Input.GetMouseButtonDown(0) && !Input.GetMouseButtonUp(0) && Input.GetMouseButton(0) && MoveObj != null && _mapObj.Avatar == MoveObj)
		{
			ProcessTouch(TouchMode.Move);
		}
		else
		{
			StopGathering();
			_isCamDrag = false;
			_mapObj = null;
			_isInitMousePosition = false;
		}
		// When the farm scene is active again and the camera is hidden, this manager takes control
		// back and shows the camera.
		if (!_camera.Visible && SceneManager.GetActiveScene().name == "farm")
		{
			CurManager = this;
			_camera.Visible = true;
		}
	}

	private void ProcessTouch(TouchMode mode)
	{
		// A Move takes over _touchMode only once the pointer leaves a circle of 3% of screen width
		// around the press, e.g. 32.4 pixels at 1080 wide; small jitter stays a Down.
		if (mode != TouchMode.Move || _touchMode == TouchMode.Move || (_downPos - Input.mousePosition).magnitude > (float)UnityEngine.Screen.width * 0.03f)
		{
			_touchMode = mode;
		}
		// A camera drag starts when the pointer passes the threshold, unless the pressed object is
		// the one being moved. _lastMousePos is set on press and updated only while dragging, so
		// until then the distance is measured from the press point.
		if (_camera.Enabled && !_isCamDrag && (MoveObj == null || _mapObj == null || _mapObj.Avatar != MoveObj) && mode != TouchMode.Down && (_lastMousePos - Input.mousePosition).magnitude > (float)EventSystem.current.pixelDragThreshold)
		{
			_isCamDrag = true;
			_farmWnd.CameraDragging = true;
			_farmWnd.SetDownTime(-1f, null);
		}
		Ray nowRay = Camera.main.ScreenPointToRay(Input.mousePosition);
		Ray prevRay = Camera.main.ScreenPointToRay(_lastMousePos);
		RaycastHit nowPosHit;
		RaycastHit prevPosHit;
		// Both the current and previous pointer rays must hit the ground; otherwise the frame does
		// no picking, seeding or camera move.
		if (_ground.Raycast(nowRay, out nowPosHit, 2000f) && _ground.Raycast(prevRay, out prevPosHit, 2000f))
		{
			if (mode == TouchMode.Down)
			{
				_mapObj = TouchMapObj(nowPosHit.point, nowRay);
				if (_mapObj != null)
				{
					_mapObj.OnPush();
				}
				_downTime = 0f;
				_lastGridPos = _grid.GetLocation(nowPosHit.point);
			}
			else if (mode == TouchMode.Up)
			{
				if (!_isCamDrag)
				{
					// A release counts as a click only on the object pressed at Down. The last
					// clicked object loses its highlight when a different one is hit.
					MapObjView mapObj = TouchMapObj(nowPosHit.point, nowRay);
					if (prev != null && prev != mapObj)
					{
						prev.HighLight(false);
					}
					DoOnClickForMapObject(mapObj);
					prev = _mapObj;
					// Releasing on empty ground while an object is in move mode places it at that
					// cell, if the cell differs from its current one.
					if (MoveObj != null && mapObj == null)
					{
						Location location = _grid.GetLocation(nowPosHit.point);
						if (MoveObj.Pos.X != location.X || MoveObj.Pos.Y != location.Y)
						{
							_grid.MoveMapObj(MoveObj, location);
							_farmWnd.CameraDragging = true;
							_lastGridPos = location;
						}
					}
				}
				_isCamDrag = false;
			}
			else if (_farmWnd.IsGatherMode)
			{
				MapObjView mapObj2 = TouchMapObj(nowPosHit.point, nowRay);
				Soil soil = ((!(mapObj2 != null)) ? null : mapObj2.GetComponent<Soil>());
				if (soil != null)
				{
					soil.DoSeed(_farmWnd.CurSeed);
				}
			}
			else if (_mapObj != null && !_isCamDrag)
			{
				if (_mapObj.Avatar == MoveObj && MoveObj != null)
				{
					Location location2 = _grid.GetLocation(nowPosHit.point);
					if (_lastGridPos.X != location2.X || _lastGridPos.Y != location2.Y)
					{
						// The object shifts by the cell delta since the last step. For example, an
						// object at 4,4 with the pointer going from 2,2 to 3,2 moves to 5,4.
						_grid.MoveMapObj(MoveObj, MoveObj.Pos + (location2 - _lastGridPos));
						_farmWnd.CameraDragging = true;
						_lastGridPos = location2;
					}
				}
				else
				{
					if (_mapObj.Avatar != null && _mapObj.Avatar.Model.Options.CanMove && !ThingsMoveDisabled)
					{
						// Hold time grows at 0.8 of real time, and only for movable objects while
						// moves are allowed, so it reaches 1 after 1.25 s.
						_downTime += Time.deltaTime * 0.8f;
					}
					if (_downTime > 0.2f)
					{
						if (_downTime > 1f)
						{
							_farmWnd.SetDownTime(_downTime, _mapObj);
							// After the window gets a full hold, the counter restarts at -1, so
							// progress reports pause until it passes 0.2 again.
							_downTime = -1f;
							_lastGridPos = _grid.GetLocation(nowPosHit.point);
						}
						else
						{
							_farmWnd.SetDownTime(_downTime, _mapObj);
						}
					}
				}
			}
			else if (_isCamDrag)
			{
				// The camera moves by the ground distance between the previous and current pointer
				// positions, so the ground point under the finger follows it.
				_camera.SetDrag(prevPosHit.point - nowPosHit.point);
				_mapObj = null;
			}
		}
		if (_isCamDrag)
		{
			_lastMousePos = Input.mousePosition;
		}
		if (_mapObj != null && MoveObj != null && _mapObj.Avatar != MoveObj)
		{
			_farmWnd.CancelObjectMove();
		}
	}

	/// <summary>
	/// Pick order: the collider of the object in move mode, then a physics hit carrying Animal,
	/// then the grid cell, then a ground chunk or ThingViewLink from all hits along the ray, with
	/// the chunk preferred.
	/// </summary>
	private MapObjView TouchMapObj(Vector3 point, Ray rayNew)
	{
		RaycastHit hit;
		MapObjView mapObj = null;
		if (MoveObj != null)
		{
			mapObj = _grid.GetView(MoveObj);
			if (mapObj.Collider != null && mapObj.Collider.Raycast(rayNew, out hit, 2000f))
			{
				return mapObj;
			}
		}
		bool animalHit = Physics.Raycast(rayNew, out hit, 2000f);
		if (animalHit)
		{
			mapObj = hit.collider.GetComponent<Animal>();
		}
		if (mapObj == null)
		{
			mapObj = _grid.ProcessTouch(point);
		}
		if (mapObj == null)
		{
			RaycastHit[] hits = Physics.RaycastAll(rayNew);
			Farm.ChunkVisual chunk = null;
			ThingViewLink thingViewLink = null;
			RaycastHit[] array = hits;
			foreach (RaycastHit h in array)
			{
				if (chunk == null && h.collider.GetComponent<Ground>() != null)
				{
					Vector2 pos = Grid.WorldPositionToCellPosition(h.point);
					theGame.ChunkManager chunkManager = theGame.TheGame.GetComponent<theGame.ChunkManager>();
					chunk = chunkManager.GetChunkVisual(pos);
				}
				if (thingViewLink == null)
				{
					thingViewLink = h.collider.GetComponent<ThingViewLink>();
				}
			}
			if (chunk != null)
			{
				mapObj = chunk;
			}
			else if (thingViewLink != null)
			{
				mapObj = thingViewLink.View;
			}
		}
		// During a tutorial, ValidTouch limits picks to the listed object names, and a pick on a
		// listed name during release is reported to the tutorial.
		if (mapObj != null && ScreenManager.ValidTouch != null)
		{
			if (ScreenManager.ValidTouch.IndexOf(mapObj.name) == -1)
			{
				mapObj = null;
			}
			else if (Input.GetMouseButtonUp(0))
			{
				OnValidTouchTouched(mapObj.name);
			}
		}
		return mapObj;
	}

	public static void OnValidTouchTouched(string objName)
	{
		// The tutorial is notified after a 0.05 s wait rather than in the same frame.
		new TweenWait(0.05f, delegate
		{
			Tutorial.Instance.OnValidTouchTouched(objName);
		}, null).DoAlive();
	}

	public void MoveCameraToCenterScreen(Vector3 pos)
	{
		Ray tmpRay = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
		RaycastHit hit;
		if (_ground.Raycast(tmpRay, out hit, 2000f))
		{
			Vector3 dragDir = pos - hit.point;
			_camera.SetMove(dragDir);
		}
	}

	public void AdjustRect(RectTransform rect)
	{
		// Takes the rect's top-left and bottom-right corners in viewport space; a margin of 0.01
		// past each screen edge is tolerated.
		Vector3 wPointOFR1 = rect.TransformPoint(new Vector3((0f - rect.sizeDelta.x) * 0.5f, rect.sizeDelta.y * 0.5f, 0f));
		Vector2 sPointOFR1 = RectTransformUtility.WorldToScreenPoint(Camera.main, wPointOFR1);
		Vector3 vPointOFR1 = Camera.main.ScreenToViewportPoint(sPointOFR1);
		Vector3 wPointOFR2 = rect.TransformPoint(new Vector3(rect.sizeDelta.x * 0.5f, (0f - rect.sizeDelta.y) * 0.5f, 0f));
		Vector2 sPointOFR2 = RectTransformUtility.WorldToScreenPoint(Camera.main, wPointOFR2);
		Vector3 vPointOFR2 = Camera.main.ScreenToViewportPoint(sPointOFR2);
		if (!(vPointOFR1.x > -0.01f) || !(vPointOFR2.x < 1.01f) || !(vPointOFR1.y < 1.01f) || !(vPointOFR2.y > -0.01f))
		{
			Ray ray1 = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
			RaycastHit hit1;
			_ground.Raycast(ray1, out hit1, 2000f);
			ray1 = Camera.main.ViewportPointToRay(new Vector3(0.6f, 0.6f, 0f));
			RaycastHit hit2;
			_ground.Raycast(ray1, out hit2, 2000f);
			// dragDir is the ground distance for a 0.1 viewport step, so multiplying the overshoot
			// by 10 scales it. For example, a left corner at x -0.05 moves the camera by -0.5 of
			// dragDir.x.
			Vector3 dragDir = hit2.point - hit1.point;
			Vector3 camMove = new Vector3();
			if (vPointOFR1.x < 0f)
			{
				camMove.x = dragDir.x * vPointOFR1.x * 10f;
			}
			if (vPointOFR2.x > 1f)
			{
				camMove.x = dragDir.x * (vPointOFR2.x - 1f) * 10f;
			}
			if (vPointOFR1.y > 1f)
			{
				camMove.z = dragDir.z * (vPointOFR1.y - 1f) * 10f;
			}
			if (vPointOFR2.y < 0f)
			{
				camMove.z = dragDir.z * vPointOFR2.y * 10f;
			}
			_camera.SetMove(camMove);
		}
	}

	private void DoOnClickForMapObject(MapObjView mapObj)
	{
		if (mapObj != null && mapObj == _mapObj)
		{
			if (_mapObj.Avatar != null)
			{
				Helper.Log("OnClick: " + _mapObj.name + " loc:[" + _mapObj.Avatar.Pos.X + "," + _mapObj.Avatar.Pos.Y + "]");
			}
			_farmWnd.OnClickThing(mapObj);
		}
	}

	private void LoadContent()
	{
		// Things with no entry or no model are skipped rather than placed.
		for (int i = 0; i < DataStorage.User.Things.Count; i++)
		{
			if (DataStorage.User.Things[i] != null && DataStorage.User.Things[i].Model != null)
			{
				_grid.AddMapObj(DataStorage.User.Things[i]);
			}
		}
	}

	protected override void OnSwitchScreen()
	{
		base.OnSwitchScreen();
		// _farmWnd can still be null here, since Awake switches to the farm screen before
		// assigning it.
		if (_farmWnd != null)
		{
			StopGathering();
		}
		_isCamDrag = false;
		_touchMode = TouchMode.None;
		_downTime = 0f;
	}

	private void StopGathering()
	{
		if (_farmWnd.IsGatherMode)
		{
			_farmWnd.SetModeGathering(false);
		}
		_farmWnd.IsDragingTouch = false;
	}

	public static BoatView Boat {
		get {
			return ((FarmContext)CurManager)._boat;
		}
	}
}
