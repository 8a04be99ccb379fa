/*
 * Runs a one-shot countdown on a component: Add arms it with a duration and callback, and Update
 * adds frame time until the elapsed time exceeds the duration. It then invokes the callback and
 * destroys this component.
 */
using UnityEngine;
using UnityEngine.Events;

public class TimerControler : MonoBehaviour {

	
	
	private bool _work;
	
	private float _timer;
	
	private float _maxTimer;
	
	private UnityAction _onAction;
	
	
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (!_work)
		{
			return;
		}
	
		_timer += Time.deltaTime;
	
		if (_timer > _maxTimer)
		{
			_timer = 0;
	
			_work = false;
	
			if (_onAction != null)
			{
				_onAction();
			}
			
			Destroy(this);
		}
	}
	
	
	public void Add(float time, UnityAction action)
	{
		_onAction = action;
		_timer = 0;
		_maxTimer = time;
	
		_work = true;
	}
}
