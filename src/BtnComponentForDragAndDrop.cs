/*
 * A click button that also tracks UI drags, so that releasing a drag is not taken as a click. Drag
 * events set the shared FarmContext.FarmVision.IsDragingTouch flag. The end of a drag starts a
 * timer that Update runs. OnPointerClick swallows one click while the local drag mark is set.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class BtnComponentForDragAndDrop : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
{
    bool _isDraging;

    bool _startTimer;
    float _timeToReset;

    void Start()
    {
    }

    /// <summary>
    /// The timer runs only after a drag ends. Once more than 1.0 s of frame time has added up, both
    /// the shared flag and the local drag mark are cleared, so later clicks go through.
    /// </summary>
    void Update()
    {
        if (_startTimer)
        {
            _timeToReset += Time.deltaTime;
            if (_timeToReset >  1.0f )
            {
                FarmContext.FarmVision.IsDragingTouch = false;
                _timeToReset = 0;
                _startTimer  = false;
                _isDraging   = false;
            }
        }
    }

    void StartResetTime()
    {
        _timeToReset = 0.0f;
        _startTimer  = true;
    }

    #region IBeginDragHandler implementation

    public void OnBeginDrag(PointerEventData eventData)
    {
        FarmContext.FarmVision.IsDragingTouch = true;
    }

    #endregion

    #region IDragHandler implementation

    public void OnDrag(PointerEventData eventData)
    {
        FarmContext.FarmVision.IsDragingTouch = true ;

        _isDraging = true;
    }

    #endregion

    #region IEndDragHandler implementation

    public void OnEndDrag(PointerEventData eventData)
    {
        FarmContext.FarmVision.IsDragingTouch = false;

        StartResetTime();
    }


    #endregion
    
    public UnityAction OnClickAction;
    public UnityAction<GameObject> OnClickActionGameObject;
    
    public void OnPointerClick(PointerEventData eventData)
    {
        // The first click after a drag is used up and clears the mark.
        if (_isDraging)
        {
            _isDraging = false;
            return;
        }
        
        if ( OnClickAction!=null )
        {
            OnClickAction();
        }

        if ( OnClickActionGameObject!=null )
            OnClickActionGameObject(gameObject);
    }
}
