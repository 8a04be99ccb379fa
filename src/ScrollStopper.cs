/*
 * For half a second after it is enabled, this holds the ScrollRect on the same object at a fixed
 * normalized position on each physics step, for each axis the scroller allows.
 */
using UnityEngine;
using UnityEngine.UI;

internal class ScrollStopper : ExtMonoBeh
{
	private ScrollRect _scroller;
	[SerializeField] private Vector2 _position = Vector2.zero;
	private float _timer = 0.5f;

	void Awake()
	{
		_scroller = GetComponent<ScrollRect>();
		_timer = 0.5f;
	}

	private void OnEnable()
	{
		// Restarts the hold each time the object is enabled.
		_timer = 0.5f;
	}
	void FixedUpdate()
	{
		if (_timer>0)
		{
			_timer -= Time.fixedDeltaTime;
			if (_scroller.horizontal)
				_scroller.horizontalNormalizedPosition = _position.x;
			if (_scroller.vertical)
				_scroller.verticalNormalizedPosition = _position.y;
		}
	}


}
