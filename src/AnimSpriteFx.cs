using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A frame-by-frame effect (a nut, ice or granite breaking): each time it is shown it plays its frames once on its
/// Image and stays on the last one.
/// </summary>
public class AnimSpriteFx : ExtMonoBeh
{
    [SerializeField] private Sprite[] _frames;
    [SerializeField] private float _frameTime = 0.05f;

    private Image _image;
    private float _time;

    private void Awake()
    {
        _image = GetComponent<Image>();
    }

    private void OnEnable()
    {
        _time = 0f;
        ShowFrame(0);
    }

    private void Update()
    {
        _time += Time.deltaTime;
        ShowFrame(Mathf.FloorToInt(_time / _frameTime));
    }

    private void ShowFrame(int frame)
    {
        if (_image == null || _frames == null || _frames.Length == 0)
            return;
        _image.sprite = _frames[Mathf.Min(frame, _frames.Length - 1)];
    }
}
