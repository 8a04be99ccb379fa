/*
 * Places, scales and fades an element by progress. Position maps the input through a dead zone
 * _zero onto 0 to 1, and OnChangeValue then interpolates local position, scale and, optionally,
 * image alpha between the two configured endpoints.
 */
using UnityEngine;
using UnityEngine.UI;

internal class MapPic : ExtMonoBeh
{
	[SerializeField] private int _posX0;
	[SerializeField] private int _posX1;
	[Space(5f)]
	[SerializeField] private int _posY0;
	[SerializeField] private int _posY1;

	[SerializeField] [Space(5f)] private float _zero;
	[Range(0f,1f)] [SerializeField] [Space(10f)] private float _value;
	[SerializeField] private bool _update;
	[Space(5f)]
	[SerializeField]
	private Vector3 _scale0 = Vector3.one;
	[SerializeField] private Vector3 _scale1 = Vector3.one;
	[Space(5f)]
	[SerializeField]
	private float _alpha0 = 1f;
	[SerializeField] private float _alpha1 = 1f;
	private Transform _self;
	private Image _image;

	private void Awake()
	{
		_zero = Mathf.Clamp(_zero, 0, 1);
		_self = transform;
		_image = GetComponent<Image>();
	}

	public float Position
	{
		set
		{
			// For example, with _zero at 0.2 an input of 0.6 becomes 0.4 / 0.8 = 0.5, and any
			// input below 0.2 becomes 0.
			_value = value < _zero ? 0 : (value - _zero) / (1f - _zero);
			OnChangeValue();
		}
	}

	void OnChangeValue()
	{
		// Before Awake, the value is stored but nothing is applied.
		if (_self == null)
			return;
		var p = _self.localPosition;
		p.x = Mathf.Lerp(_posX0, _posX1, _value);
		p.y = Mathf.Lerp(_posY0, _posY1, _value);
		_self.localPosition = p;
		_self.localScale = Vector3.Lerp(_scale0, _scale1, _value);
		// Alpha is left untouched when Helper.IsEqual treats the two endpoint alphas as equal
		// within 0.001.
		if (!Helper. IsEqual(_alpha0,_alpha1, 0.001f) && _image!=null)
		{
			var c = _image.color;
			c.a = Mathf.Lerp(_alpha0, _alpha1, _value);
			_image.color = c;
		}
	}
}
