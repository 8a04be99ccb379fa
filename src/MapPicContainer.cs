/*
 * Passes one progress value to every MapPic child found at Awake, and each child then applies its
 * own dead zone.
 */
using System;
using UnityEngine;

internal class MapPicContainer : ExtMonoBeh
{
	[SerializeField] [Range(0, 1)] private float _value;
	[SerializeField] private bool _update;
	private MapPic[] _pics;

	private void Awake()
	{
		_pics = GetComponentsInChildren<MapPic>();
	}
	void OnChangeValue()
	{
		for (int i = 0; i < _pics.Length; i++)
		{
			_pics[i].Position = _value;
		}
	}

	public float Position
	{
		get { return _value; }
		set
		{
			_value = value;
			OnChangeValue();
		}
	}
}
