/*
 * Shows the "spoken_head" window with a character, text, a highlighted hole, head position and
 * arrow offset, and stays unfinished until a valid touch hides it. An optional "Names" array
 * replaces the screen manager's list of touchable objects for this step.
 */
using System.Collections.Generic;
using UnityEngine;
using utils;

/// <summary>
/// Действие показывает управляемую говорящую голову
/// </summary>
internal class TutorSpokenHead : TutorAction
{
    private readonly string _pers;
    private readonly string _text;
    private readonly Vector2 _holePos;
    private readonly Vector2 _holeSize;
    private readonly int _headPos;
    private readonly Vector2 _arrowOffset;
    private readonly List<string> _names = null;

    private SpokenHeadWnd _wnd;

    private bool _isFinished;

    public TutorSpokenHead(JSONNode node)
    {
        _pers = node.GetKey("Pers", string.Empty);
        _text = node.GetKey("Text", string.Empty);
        _holePos = node.GetVector("HolePos", Vector3.zero);
        _holeSize = node.GetVector("HoleSize", Vector3.zero);
        _headPos = node.GetInt("HeadPos", 0);
        _arrowOffset = node.GetVector("ArrowOffset", Vector3.zero);

        // An absent key leaves _names null, so DoStart keeps the current valid-touch list; a
        // present but empty array installs an empty list.
        if (node["Names"] == null)
        {
            _names = null;
        }
        else
        {
            _names = new List<string>();
            JSONArray valNames = node.GetArray("Names");
            for (int i = 0; i < valNames.Count; ++i)
            {
                _names.Add((string) valNames[i]);
            }
        }
    }

    public override void DoStart()
    {
        base.DoStart();

        if (_names != null)
        {
            ScreenManager.ValidTouch = _names;
        }
        _wnd = ScreenManager.CurManager.GetScreen<SpokenHeadWnd>("spoken_head");
        _wnd.Setup(_headPos, _pers, _text, _holePos, _holeSize, _arrowOffset);
        
        _wnd.OnShow();
    }

    public override bool IsFinished()
    {
        return _isFinished;
    }

    public override void OnValidTouched(string objName)
    {
        base.OnValidTouched(objName);

        // Any valid touch, whatever objName is, closes the window and ends the step.
        _wnd.Visible = false;
        _isFinished = true;
    }
}
