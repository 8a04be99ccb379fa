/*
 * Makes child ExToggles exclusive. At Awake it subscribes to each one's OnChange. When one turns
 * on, every other toggle that is on is set off, and that set fires OnChange again without further
 * effect.
 */
using UnityEngine;


[ExecuteInEditMode]
class ExToggleGroup:ExtMonoBeh 
{
	ExToggle[] _togles;

	void Awake()
	{
		_togles = GetComponentsInChildren<ExToggle>();

		for ( int i = 0; i <  _togles.Length ; i++)
		{
			ExToggle toogle = _togles[i];
			toogle.OnChange += OnTogleChange;
		}
	}

	void OnTogleChange(ExToggle toogle)
	{
		if ( toogle.IsOn)
		{
			for (int i = 0; i < _togles.Length; i++)
			{
				if (_togles[i].IsOn && _togles[i] != toogle)
				{
					_togles[i].IsOn = false;
				}
			}
		}
	}
}
