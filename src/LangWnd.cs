/*
 * Language picker screen: it shows a selection marker on the current language. A language button
 * switches the language, saves the game without decorations and calls OnShow again so the markers
 * follow.
 */
using UnityEngine;
using UnityEngine.UI;
using utils;

internal class LangWnd : GuiScreen
{
    protected override void OnStart()
    {
        base.OnStart();
        _selRus = GetChild<Image>("select_rus");
        _selEng = GetChild<Image>("select_eng");
        // The two Chinese markers may be missing from the layout; OnShow checks only those two for
        // null.
        _selZho = GetChild<Image>("select_zho");
        _selChi = GetChild<Image>("select_chi");
    }

    public override void OnShow()
    {
        base.OnShow();
        // Exactly one marker is active when the current language is one of the four; for any other
        // language none is.
        _selRus.gameObject.SetActive(Lang.Instance.CurLang == SystemLanguage.Russian);
        _selEng.gameObject.SetActive(Lang.Instance.CurLang == SystemLanguage.English);
        if (_selZho != null)
            _selZho.gameObject.SetActive(Lang.Instance.CurLang == SystemLanguage.ChineseSimplified);
        if (_selChi != null)
            _selChi.gameObject.SetActive(Lang.Instance.CurLang == SystemLanguage.ChineseTraditional);
    }

    /// <summary>
    /// Every language button runs the same three steps. Calling OnShow directly refreshes the
    /// markers without switching screens.
    /// </summary>
    protected override void OnBtnClick(string btn, ClickAction action)
    {
        if (btn == "btn_rus")
        {
            Lang.Instance.SetLang(SystemLanguage.Russian);
            DataStorage.User.SaveGame(saveDecoration: false);
            OnShow();
        }
        else if (btn == "btn_eng")
        {
            Lang.Instance.SetLang(SystemLanguage.English);
            DataStorage.User.SaveGame(saveDecoration: false);
            OnShow();
        }
        else if (btn == "btn_zho")
        {
            Lang.Instance.SetLang(SystemLanguage.ChineseSimplified);
            DataStorage.User.SaveGame(saveDecoration: false);
            OnShow();
        }
        else if (btn == "btn_chi")
        {
            Lang.Instance.SetLang(SystemLanguage.ChineseTraditional);
            DataStorage.User.SaveGame(saveDecoration: false);
            OnShow();
        }
        else
            base.OnBtnClick(btn, action);
    }

    #region Fields

    private Image _selRus;
    private Image _selEng;
    Image _selZho;
    Image _selChi;

    #endregion
}
