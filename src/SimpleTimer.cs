/*
 * Calls a callback every delay seconds after Setup, and the first call comes on the first Update
 * because the timer starts below zero.
 */
using UnityEngine;
using UnityEngine.Events;

internal class SimpleTimer : ExtMonoBeh
{
	public void Setup(float delay, UnityAction cb)
	{
		_cb = cb;
		_delay = delay;
	}

	void Update()
	{
		if (_cb == null)
			return;
		_timer -= Time.deltaTime;
		if (_timer < 0)
		{
			// The timer resets to the full delay, so frame lateness is not carried over.
			_timer = _delay;
			_cb();
		}
	}

	private float _delay;
	private UnityAction _cb;
	private float _timer = -1;
}
