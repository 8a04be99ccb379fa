using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using utils;

/// <summary>
/// A line of the tutorial's story: a character's banner and a phrase typed out letter by letter.
/// The Next button first shows the whole phrase, then calls the handler (or closes the window
/// when there is none). The text is a language key.
/// </summary>
internal class StoryLineWnd : GuiScreen
{
    /// <summary>
    /// Letters typed per second.
    /// </summary>
    private const float TypeSpeed = 30f;

    [SerializeField] private Image _pers;
    [SerializeField] private Text _text;

    private string _phrase = string.Empty;
    private float _typed;
    private UnityAction _handler;

    public void Setup(string pers, string text)
    {
        _pers.sprite = ResStorage.GetSprite(pers);
        _phrase = Lang.Get(text);
        _typed = 0f;
        _text.text = string.Empty;
    }

    public void SetHandler(UnityAction handler)
    {
        _handler = handler;
    }

    private void Update()
    {
        if (_typed < _phrase.Length)
        {
            _typed += TypeSpeed * Time.deltaTime;
            _text.text = _phrase.Substring(0, Mathf.Min(_phrase.Length, (int)_typed));
        }
    }

    protected override void OnBtnClick(string btn, ClickAction action)
    {
        if (btn != "btn_next")
        {
            base.OnBtnClick(btn, action);
            return;
        }

        if (_typed < _phrase.Length)
        {
            _typed = _phrase.Length;
            _text.text = _phrase;
        }
        else if (_handler != null)
        {
            _handler();
        }
        else
        {
            Visible = false;
        }
    }
}
