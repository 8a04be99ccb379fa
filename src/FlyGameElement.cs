using theGame;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Flies a UI image from a start point to a registered target image over about one second. After a
/// Setup call, Update moves and resizes it each frame; once time reaches 1 it calls the callback,
/// plays a sound for storage targets and destroys itself. Until Setup runs, Update does nothing.
/// </summary>
public class FlyGameElement : MonoBehaviour
{
    public Image FlyImage;

    private theGame.GameElementInformation _infoEnd;
    private Vector3 _positionStart;
    private Vector3 _positionEnd;
    private Vector2 _sizeStart;
    private Vector2 _sizeEnd;
    private UnityEngine.Events.UnityAction<GameObject> OnAction;
    private bool _isStorage;

    /// <summary>
    /// _isWork gates Update, and _time runs from 0 to 1 across the flight.
    /// </summary>
    private bool _isWork;
    private float _time;
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (!_isWork)
            return;

        // The finish check comes before the advance, so completion happens on the frame after
        // _time reaches 1.
        if (_time >= 1f)
        {
            _isWork = false;
            if (OnAction != null)
            {
                // The callback runs before destruction, so it receives the object while it still
                // exists.
                OnAction.Invoke(this.gameObject);
            }

            if (_isStorage)
            {
                SoundExtention.PlaySound(ScreenManager.CurManager.gameObject, string.Empty, "resource_fly");
            }

            DestroyImmediate(gameObject);
            return;
        }

        // The time advances by the frame's seconds, so the flight lasts about one second whatever
        // the frame rate.
        _time += Time.deltaTime / (1);
        // The target position is read live each frame, so the icon follows a moving target.
        // Position eases out with a sine while size grows linearly: at time 0.5 the icon has
        // covered about 71% of the distance but only half the size change.
        Vector3 pos = Vector3.Lerp(_positionStart, _infoEnd.ImagePtr.rectTransform.position, Mathf.Sin(_time * (Mathf.PI / 2)));
        Vector2 size = Vector2.Lerp(_sizeStart, _sizeEnd, _time);
        SetPosition(pos, size);
    }

    private void SetPosition(Vector3 pos, Vector2 size)
    {
        gameObject.GetComponent<RectTransform>().position = pos;
        FlyImage.GetComponent<RectTransform>().sizeDelta = size;
    }

    public void Setup(GameElementInformation infoStart, GameElementInformation infoEnd, UnityEngine.Events.UnityAction<GameObject> action, bool isStorage)
    {
        _infoEnd = infoEnd;
        FlyImage.sprite = infoStart.ImagePtr.sprite;
        _positionStart = infoStart.ImagePtr.rectTransform.position;
        _sizeStart = infoStart.ImagePtr.GetComponent<RectTransform>().sizeDelta;
        _positionEnd = infoEnd.ImagePtr.rectTransform.position;
        _sizeEnd = infoEnd.ImagePtr.GetComponent<RectTransform>().sizeDelta;

        SetPosition(_positionStart, _sizeStart);
        _isStorage = isStorage;

        OnAction = action;
        _time = 0;
        _isWork = true;
        gameObject.SetActive(true);
    }

    /// <summary>
    /// This overload does not touch _isStorage, so it keeps its previous value, which is false on a
    /// fresh clone.
    /// </summary>
    public void Setup(Sprite sprite, Vector3 pos, Vector2 size, GameElementInformation infoEnd, UnityEngine.Events.UnityAction<GameObject> action)
    {
        _infoEnd = infoEnd;
        FlyImage.sprite = sprite;
        _positionStart = pos;
        _sizeStart = size;
        _positionEnd = infoEnd.ImagePtr.rectTransform.position;
        _sizeEnd = infoEnd.ImagePtr.GetComponent<RectTransform>().sizeDelta;

        SetPosition(_positionStart, _sizeStart);
        OnAction = action;
        _time = 0;
        _isWork = true;
        gameObject.SetActive(true);
    }
}
