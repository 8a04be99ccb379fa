/*
 * Runs a boat trip in two legs along two spline paths. DoWork starts the first spline. When that
 * spline ends, its callback switches to the second boat and starts the second spline, and the
 * second spline's end callback stops the trip. The fields _isWork, _time and _isStart record which
 * leg is running. Update uses them to change the active boat's sort order once, after a set delay.
 * Particle sets are switched on or off for each leg, and the ship loop sound runs from the first
 * start to the final end. The end callbacks are wired in Start, so the chain only moves on once
 * Start has run.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;

public class BoatController : MonoBehaviour 
{
    /// <summary>
    /// Boat object shown during the first leg; every method that changes visibility activates
    /// exactly one of these two objects.
    /// </summary>
    public GameObject BoatStartToWork;
    public GameObject BoatEndToWork;

    public SplineController SplineStart;
    public SplineController SplineEnd;

    public GameObject[] ParticleStart;
    public GameObject[] ParticleEnd;

    public SortingGroup StartBoat;
    public SortingGroup EndBoat;

    /// <summary>
    /// Sort order the first boat gets when its leg starts; after STimeRefreshSortingLayer seconds
    /// Update switches it to SSortingLayerEnd.
    /// </summary>
    public int SSortingLayerStart = 20;
    public float STimeRefreshSortingLayer = 10;

    public int SSortingLayerEnd = -1;

    /// <summary>
    /// The same start order, delay and end order, applied to EndBoat during the second leg.
    /// </summary>
    public int ESortingLayerStart = 20;
    public float ETimeRefreshSortingLayer = 10;

    public int ESortingLayerEnd = -1;

    bool _isWork = false;
    /// <summary>
    /// Seconds elapsed in the current leg; each StartWork method resets it to 0.
    /// </summary>
    float _time = 0;
    bool _isStart = true;

	void Start () 
    {
        // Plain assignment replaces any earlier handler on each spline.
        SplineStart.OnActionEnd = OnActionEndStartPath;
        SplineEnd.OnActionEnd = OnActionEndEndPath;

        ShowParticle(ParticleStart, false);
        ShowParticle(ParticleEnd, false);

        SplineEnd.SetCurrentPosition(0);
	}

    void OnActionEndStartPath()
    {
        StartWorkEndBoat();
    }

    void OnActionEndEndPath()
    {
        // Pins the end boat at position 1, the value used throughout as the end of a path (0 is
        // the start).
        SplineEnd.SetCurrentPosition(1);
        // Clearing the flag stops Update's timing and makes IsWork report false.
        _isWork = false;

        AudioSource audio = GetComponent<AudioSource>();
        // The null check lets the object work without an AudioSource.
        if (audio != null)
        {
            audio.Stop();
        }
        ShowParticle(ParticleEnd, false);

        ScreenManager.CurManager.StopSound("ship_loop");
    }

    public void InitShipPosition(bool completedMission)
    {
        if (completedMission)
        {
            BoatStartToWork.gameObject.SetActive(false);
            BoatEndToWork.gameObject.SetActive(true);
            SplineEnd.SetCurrentPosition(1);
        }
        else
        {
            BoatStartToWork.gameObject.SetActive(true);
            BoatEndToWork.gameObject.SetActive(false);
            SplineStart.SetCurrentPosition(0);
        }
    }

	void Update () 
    {
        if (!_isWork) return;
        _time += Time.deltaTime;
        if (_isStart)
        {
            if(_time > STimeRefreshSortingLayer)
            {
                // Example: with a delay of 10, after 10 s the order drops from 20 to -1. Setting
                // _time to -10000 means it needs over 10000 more seconds to pass the delay again,
                // so the change happens once per leg.
                _time = -10000;
                StartBoat.sortingOrder = SSortingLayerEnd;
            }
        }
        else
        {
            if(_time > ETimeRefreshSortingLayer)
            {
                _time = -10000;
                EndBoat.sortingOrder = ESortingLayerEnd;
            }
        }
    }

    public bool IsWork
    {
        get { return _isWork; }
    }

    public void DoWork()
    {
        StartWorkStartBoat();
    }

    public void StartWorkStartBoat()
    {
        ScreenManager.CurManager.PlaySound("ship_loop", 0);

        SplineStart.DoWork();
        _isWork = true;
        _time = 0;
        _isStart = true;

        StartBoat.sortingOrder = SSortingLayerStart;
        SplineEnd.SetCurrentPosition(0);

        ShowParticle(ParticleStart, true);
        ShowParticle(ParticleEnd, false);
    }

    /// <summary>
    /// Iterates the whole array; a null array or null element would throw.
    /// </summary>
    public void ShowParticle(GameObject[] particle, bool active)
    {
        foreach (GameObject go in particle)
        {
            go.SetActive(active);
        }

    }

    public void StartWorkEndBoat()
    {
        // Moves the end boat's parent to a distant local position before the boat is activated.
        BoatEndToWork.transform.parent.transform.localPosition = new Vector3(-10000000, -10000000, 0);
        SplineEnd.DoWork();
        SplineEnd.SetCurrentPosition(0);
        BoatStartToWork.gameObject.SetActive(false);
        BoatEndToWork.gameObject.SetActive(true);

        // _isWork is not touched here, so it stays true from the first leg; resetting _time and
        // _isStart makes Update time the second leg against ETimeRefreshSortingLayer.
        _time = 0;
        _isStart = false;

        EndBoat.sortingOrder = ESortingLayerStart;

        ShowParticle(ParticleStart, false);
        ShowParticle(ParticleEnd, true);
    }

    /// <summary>
    /// Restores first-boat visibility and start order only; spline positions, particles and _isWork
    /// are left as they are.
    /// </summary>
    public void BoatRefresh()
    {
        BoatStartToWork.gameObject.SetActive(true);
        BoatEndToWork.gameObject.SetActive(false);
        StartBoat.sortingOrder = SSortingLayerStart;
    }

}
