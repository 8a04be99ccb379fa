/*
 * A button that fires OnClickAction once on click and again and again while it is held down.
 * Pointer down starts the hold and Update fires at shorter and shorter intervals. Release, exit or
 * a click stops it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class BtnIncrimentComponent : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
	public UnityAction OnClickAction;

	bool _isPressButton = false;
	float _time = 0;
	float _incrimentIteration = 0;
	float _maxTime = 0.5f;
	float _maxIteration = 5.0f;

	void Start()
	{
	}

	void Update()
	{
		if ( _isPressButton )
		{
			_time += Time.deltaTime;
			// Each repeat cuts the interval by a fifth of 0.5 s: 0.5, 0.4, 0.3, 0.2, 0.1, then 0
			// or below. From the sixth repeat on, it fires on every frame in which time advances.
			float maxCurTime = _maxTime - _maxTime/_maxIteration*_incrimentIteration;
			if ( _time > maxCurTime)
			{
				_time = 0;
				_incrimentIteration += 1;
				if ( OnClickAction!=null )
				{
					OnClickAction();
				}
			}
		}
	}

	public void Reset()
	{
		_time = 0;
		_incrimentIteration = 0;
		_isPressButton = false;
	}

	public bool Visible
	{
		set{

			// The hold state is reset only when the active state really changes.
			if ( gameObject.activeSelf!=value )
			{
				Reset();
			}
			gameObject.SetActive(value);
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if ( OnClickAction!=null )
		{
			OnClickAction();
		}
		_isPressButton = false;
	}


	public void OnPointerDown(PointerEventData eventData)
	{
		_isPressButton = true;
		_time = 0;
		_incrimentIteration = 0;
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		_isPressButton = false;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		_isPressButton = false;
	}
}
