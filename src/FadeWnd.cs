/*
 * Fades a full-screen image's alpha from one value to another over a set time, then calls an
 * optional handler once. OnShow reads "from;to" from ShowTag, defaulting to "1;0", and reads the
 * duration in milliseconds from ShowParam. Update then interpolates frame by frame using unscaled
 * time, so the fade also runs while the game's time scale is 0.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

internal class FadeWnd : GuiScreen
{
    private Image _image;

    private UnityEngine.Events.UnityAction _handler;

    private float _from;

    private float _to;

    private float _time;

    private bool _skipFirstUpdate;

    private float _duration = -1;

    protected override void OnStart()
    {
        base.OnStart();
        _image = GetChild<Image>("fade");
        Color color = _image.color;
        color.a = 1;
        _image.color = color;
    }

    public override void OnShow()
    {
        base.OnShow();

        string[] p = ShowTag.Split(';');

        if (p.Length < 2)
        {
            p = "1;0".Split(';');
        }

        _from = float.Parse(p[0], CultureInfo.InvariantCulture);
        _to = float.Parse(p[1], CultureInfo.InvariantCulture);

        // ShowParam 500 gives 0.5 seconds, and 0 falls back to one second.
        _duration = ShowParam == 0 ? 1 : ShowParam * 0.001f;

        Color c = _image.color;
        c.a = _from;
        _image.color = c;

        _time = _duration;

        _skipFirstUpdate = true;
    }

    private void Update()
    {
        if (_skipFirstUpdate)
        {
            _skipFirstUpdate = false;
            return;
        }

        // _time counts down from the duration. At 0.25 s left of 1 s the alpha is 75% of the way
        // to _to. Setting -1 when it ends stops further updates and keeps the handler from being
        // called again.
        if (_time > -0.5f)
        {
            _time -= Time.unscaledDeltaTime;
            if (_time < 0)
            {
                Color c = _image.color;
                c.a = _to;
                _image.color = c;
                _time = -1;
                if (_handler != null)
                {
                    _handler();
                }
            }
            else
            {
                Color c = _image.color;
                c.a = Mathf.Lerp(_from, _to, 1f - _time / _duration);
                _image.color = c;
            }
        }
    }

    public void SetHandler(UnityEngine.Events.UnityAction handler)
    {
        _handler = handler;
    }
}
