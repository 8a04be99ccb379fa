/*
 * A toggle that shows _active or _notActive by its state and flips when its Button is clicked. The
 * visuals are refreshed on each Update, in edit mode too.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


[ExecuteInEditMode]
class ExToggle:ExtMonoBeh 
{
	public UnityAction<ExToggle> OnChange = delegate(ExToggle a){};


	[SerializeField] GameObject _active;
	[SerializeField] GameObject _notActive;
	[SerializeField]bool _isOn = false; 

	ExToggleGroup _group;

	void Awake()
	{
		_group = GetComponentInParent<ExToggleGroup>();

		Button button = GetComponent<Button>();
		if ( button!=null )
		{
			button.onClick.AddListener(OnClick);
		}
	}

	void OnClick()
	{
		// Inside an ExToggleGroup, clicking a toggle that is on does nothing. Only another toggle
		// turning on can switch it off.
		if ( _isOn && _group != null)
			return;

		_isOn = !_isOn;
		OnChange(this);
	}

	void Update()
	{
		if ( _active!=null )
		{
			_active.SetActive( _isOn);
		}

		if ( _notActive!=null )
		{
			_notActive.SetActive( !_isOn);

		}

	}

	public bool IsOn
	{
		get{
			return _isOn;
		}

		set
		{
			_isOn = value;
			Update();
			OnChange(this);
		}
	}
}
