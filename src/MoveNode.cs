/*
 * Floating confirm/cancel control for moving an object on the farm grid. Setup takes a fill
 * fraction: below 1 a progress bar shows in place of the buttons, and at 1 or above the buttons
 * appear. On each physics tick, once the bar is hidden and FarmContext has an object being moved,
 * the control tracks that object's view. While the grid reports a busy cell, the OK button is
 * swapped for its disabled image. Otherwise the control follows the mouse. Tutorial mode freezes
 * the button logic.
 */
using UnityEngine;
using UnityEngine.UI;

internal class MoveNode : ExtMonoBeh
{
    private ButtonAnims _btnOk;
    private Image _btnOkDis;
    private ButtonAnims _btnCancel;
    private Image _btnCancelDis;
    private Image _progress;
    private RectTransform _self;
    private bool _tutor;
    
    private void Awake()
    {
        _self = GetComponent<RectTransform>();
        _btnOk = GetChild<ButtonAnims>("btn_move_ok");
        _btnOkDis = GetChild<Image>("btn_move_ok_disable");
        _btnCancel = GetChild<ButtonAnims>("btn_move_cancel");
        _btnCancelDis = GetChild<Image>("btn_move_cancel_disable");
        _progress = GetChild<Image>("progress");
    }

    public void Setup(float wait)
    {
        // In tutorial mode SetTutorMode owns the button states, so Setup leaves them alone.
        if (_tutor)
            return;
        
        _progress.fillAmount = wait;
        _progress.gameObject.SetActive(wait < 1);
        _btnOk.gameObject.SetActive(wait >= 1);
        _btnCancel.gameObject.SetActive(wait >= 1);
        _btnOkDis.gameObject.SetActive(wait >= 1);
        _btnCancelDis.gameObject.SetActive(false);
    }

    public bool Wait
    {
        get
        {
            // True while the progress bar shows, that is, when Setup was last given a value below
            // 1.
            return _progress.gameObject.activeSelf;
        }
    }
    
    private void FixedUpdate()
    {
        if (!_progress.gameObject.activeSelf && FarmContext.MoveObj != null)
        {

            if (!_tutor)
            {
                _btnOkDis.gameObject.SetActive(FarmContext.Grid.HaveBusy);
                _btnOk.gameObject.SetActive(!_btnOkDis.gameObject.activeSelf);
            }

            Helper.MoveGuiToWorld(_self, FarmContext.Grid.GetView(FarmContext.MoveObj).Position);
        }
        else
        {
            Helper.MoveGuiToMouse(_self);
        }
    }

    /// <summary>
    /// OK's visibility comes from okState, and its disabled image matches it. The cancel button is
    /// hidden, and its disabled image shows only when tutor is true.
    /// </summary>
    public void SetTutorMode(bool tutor, bool okState)
    {
        _tutor = tutor;
        _btnOk.Visible = okState;
        _btnOkDis.gameObject.SetActive(_btnOk.Visible);
        _btnCancelDis.gameObject.SetActive(tutor);
        _btnCancel.Visible = false;
    }
}
