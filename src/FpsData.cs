using UnityEngine;
using UnityEngine.UI;

class FpsData : MonoBehaviour
{
	public Text Fps;
	void Awake()
	{
		// The readout is shown only when the build is not a publishing build.
		if (!theGame.Startup.PublishingBuild)
			gameObject.SetActive(true);
		else
		{
			gameObject.SetActive(false);
		}
	}
 
	int _frameCount = 0;
	float _dt = 0.0f;
	private float _timeLeft;
	private float _accum;
	private float _frames;

	void Update()
	{
		_timeLeft -= Time.deltaTime;
		// Averages timeScale / deltaTime over 0.5 s windows. _timeLeft starts at 0, so the first
		// frame already shows a value.
		_accum += Time.timeScale / Time.deltaTime;
		_frames++;

		// Interval ended - update GUI text and start new interval
		if (_timeLeft <= 0.0)
		{
			// display two fractional digits (f2 format)
			float fps = _accum / _frames;
			Fps.text = "fps:" + fps.ToString("F2");
			_timeLeft = 0.5f;
			_accum = 0f;
			_frames = 0f;
		}
	}
}
