/*
 * Tutorial step actions: each class reads its settings from a JSON node in its constructor, sets
 * things up in DoStart, and through DoUpdate and IsFinished either changes game state or waits for
 * a condition. Several steps share the "spoken_head" window to show a character's text, with an
 * arrow or an animated finger that points at a farm object. Some state outlives a single step:
 * FarmContext.ThingsMoveDisabled, ScreenManager.ValidTouch, and the static
 * TutorHideUi.HidedElements list that TutorShowUi reads back. In TutorWaitCraft and
 * TutorWaitGather, IsFinished picks the target transform that DoUpdate then draws. DoUpdate
 * therefore depends on IsFinished having run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using utils;

/// <summary>
/// Как долго подсказки запрещают или нет двигать вещи на поле
/// </summary>
class TutorThingsMove : TutorAction
{
    /// <summary>
    /// True permits moving things. It is stored inverted in FarmContext.ThingsMoveDisabled, so a
    /// node without "Enable" falls back to false and disables moving.
    /// </summary>
    private readonly bool _enabled;

    public TutorThingsMove(JSONNode node)
    {
        _enabled = node.GetBool("Enable", false);
    }

    public override void DoStart()
    {
        base.DoStart();
        // The global flag keeps this value after the step ends, until another TutorThingsMove sets
        // it again.
        FarmContext.ThingsMoveDisabled = !_enabled;
    }
}

/// <summary>
/// Показывает диалог указывая на объект
/// </summary>
class TutorTips : TutorAction
{
    private readonly string _pers;
    private readonly string _text;
    /// <summary>
    /// Second text, used while the target lies in the central lower part of the view; see the check
    /// in DoUpdate.
    /// </summary>
    private readonly string _text2;
    private readonly string _targPers;
    private readonly string _targThing;
    private readonly Vector2 _arrowOffset;

    /// <summary>
    /// Resolved once in DoStart. It stays null when neither TargetPers nor TargetThing is given,
    /// and then the tip keeps the placement set in DoStart.
    /// </summary>
    private Transform _targetView;
    private SpokenHeadWnd _wnd;
    /// <summary>
    /// Set only by OnValidTouched, and only when a target was configured.
    /// </summary>
    private bool _isFinished;

    public TutorTips(JSONNode node)
    {
        _pers = node.GetKey("Pers", string.Empty);
        _text = node.GetKey("Text", string.Empty);
        // Defaults to the first text, so leaving out "Text2" shows the same text wherever the
        // target is.
        _text2 = node.GetKey("Text2", _text);
        _targPers = node.GetKey("TargetPers", string.Empty);
        _targThing = node.GetKey("TargetThing", string.Empty);
        // GetVector yields a Vector3; the cast to Vector2 drops z.
        _arrowOffset = (Vector2)node.GetVector("ArrowOffset", Vector3.zero);
    }

    public override void DoStart()
    {
        base.DoStart();

        _wnd = ScreenManager.CurManager.GetScreen<SpokenHeadWnd>("spoken_head");
        // First placement uses direction 0 and position zero. The DoUpdate call at the end of
        // DoStart replaces it when a target exists.
        _wnd.SetupTips(0, _pers, _text, Vector2.zero);
        _wnd.OnShow();

        // A character target takes priority; TargetThing is only looked at when TargetPers is
        // empty.
        if (!string.IsNullOrEmpty(_targPers))
        {
            _targetView = CharManager.Get(_targPers).transform;
        }
        else if (!string.IsNullOrEmpty(_targThing))
        {
            DbMapObjAvatar thing = DataStorage.MapAvatars[_targThing];
            _targetView = FarmContext.Grid.GetView(thing).transform;
        }

        // Runs one update at once so that the arrow is aimed at the target on the first frame, not
        // only from the next one.
        DoUpdate();
    }

    public override void DoUpdate()
    {
        base.DoUpdate();

        if (_targetView != null)
        {
            //вычисляем сторону экрана где находится цель
            Vector3 p = Camera.main.WorldToViewportPoint(_targetView.position);
            // Direction code from the target's viewport position. Top band (y>0.8) gives 3, 2 or 1
            // from left to right; bottom band (y<0.2) gives 5, 6 or 7; middle band left (x<0.4)
            // gives 4; anything else stays 0. Example: (0.3, 0.9) gives 3, and (0.8, 0.5) gives 0.
            int dir = 0;
            if (p.y > 0.8f)
            {
                if (p.x < 0.4f)
                    dir = 3;
                else if (p.x > 0.6f)
                    dir = 1;
                else
                    dir = 2;
            }
            else if (p.y < 0.2f)
            {
                if (p.x < 0.4f)
                    dir = 5;
                else if (p.x > 0.6f)
                    dir = 7;
                else
                    dir = 6;
            }
            else if (p.x < 0.4f)
            {
                dir = 4;
            }

            //масмтабируем контейнер подсказки для различных разрешений экрана
            CanvasScaler scaler = ScreenManager.CurManager.GetComponent<CanvasScaler>();

            //переводим смещения стрелки подсказки в локальные координаты
            int scrW = Screen.width;
            int scrH = Screen.height;

            Vector2 arrowPos = Camera.main.WorldToScreenPoint(_targetView.position);

            Vector2 arrowShift = _arrowOffset;
            // For the left-side codes 3, 4 and 5 the horizontal offset is mirrored. For example,
            // offset (40, 10) with dir 4 becomes (-40, 10).
            if (dir > 2 && dir < 6)
            {
                arrowShift.x = -_arrowOffset.x;
            }
            // The offset is given in canvas reference units and is scaled to pixels by the ratio
            // of screen height to reference height. Example: reference height 1080 on a 720-pixel
            // screen turns a 30-unit shift into 20 pixels.
            arrowPos += arrowShift * Screen.height / scaler.referenceResolution.y;

            //чтобы стрелка не уходила за края экрана, клиппим ее позицию
            arrowPos.x = Mathf.Max(0, arrowPos.x);
            // The clamp keeps the point in [0, width] x [0, height] before conversion, so the
            // arrow stays on screen even when the target is off-screen.
            arrowPos.x = Mathf.Min(scrW, arrowPos.x);
            arrowPos.y = Mathf.Max(0, arrowPos.y);
            arrowPos.y = Mathf.Min(scrH, arrowPos.y);

            // Converts the clamped screen point into the window's local rect coordinates, reusing
            // arrowPos for the result.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_wnd.GetComponent<RectTransform>(), arrowPos, Camera.main, out arrowPos);

            string text = _text;
            // Text2 is chosen only when the target is inside x in (0.1, 0.9) and y in (0, 0.7).
            // For example, viewport (0.5, 0.5) shows Text2, while (0.5, 0.9) shows Text.
            if (p.y > 0.0f && p.y < 0.7f && p.x > 0.1f && p.x < 0.9f)
            {
                text = _text2;
            }

            _wnd.SetupTips(dir, _pers, text, arrowPos);
        }
    }


    public override bool IsFinished()
    {
        return _isFinished;
    }

    public override void OnValidTouched(string objName)
    {
        base.OnValidTouched(objName);
        // Any valid touch hides the window, even one on an object other than the target.
        _wnd.Visible = false;
        // Without a configured target the step cannot finish through this method.
        if (!string.IsNullOrEmpty(_targPers) || !string.IsNullOrEmpty(_targThing))
        {
            // Compares the touched object's name with the target GameObject's name. A touch on
            // another object sets the flag back to false.
            _isFinished = objName == (_targetView).name;
        }
    }
}


/// <summary>
/// Отправляет аналитику
/// </summary>
class TutorAnalyticAction : TutorAction
{
    private readonly string _key;
    public TutorAnalyticAction(JSONNode node)
    {
        _key = node.GetKey("Key", string.Empty);
    }

    public override void DoStart()
    {
        base.DoStart();
        // Writes the key to the log before sending.
        Debug.LogWarning("AnalyticAction := " + _key);
        string versionAb = string.Empty;
        // Players in tutorial variant B get a "_b" suffix, so key "step1" is sent as "step1_b".
        if (DataStorage.User.TutorialAb == TutorialABEnum.Tutorial_B)
            versionAb = "_b";

        // Sends only when the game object carries a SenderAnalyticComponent; otherwise nothing
        // goes out. The event category is "tutorial".
        if (theGame.TheGame.GetComponent<theGame.SenderAnalyticComponent>() != null)
            theGame.TheGame.GetComponent<theGame.SenderAnalyticComponent>().Send("tutorial", _key + string.Empty + versionAb);
    }
}


/// <summary>
/// Делает объекты на экране тачабельными
/// </summary>
class TutorValidTouch : TutorAction
{
    /// <summary>
    /// Null when the node has no "Names" key; otherwise the listed names, possibly none.
    /// </summary>
    private readonly List<string> _names;
    public TutorValidTouch(JSONNode node)
    {
        // Keeps an absent key (null) apart from a given list, so ScreenManager.ValidTouch receives
        // exactly one of the two.
        if (node["Names"] == null)
            _names = null;
        else
        {
            _names = new List<string>();

            JSONArray names = node.GetArray("Names");
            for (int i = 0; i < names.Count; i++)
            {
                _names.Add((string)names[i]);
            }
        }
    }

    public override void DoStart()
    {
        base.DoStart();
        // Replaces the valid touch list for the following steps; TutorWaitCraft and
        // TutorWaitGather later remove names from it.
        ScreenManager.ValidTouch = _names;
    }
}


/// <summary>
/// Ожидает когда завершится крафт вещи
/// </summary>
class TutorWaitConstruct : TutorAction
{
    private readonly string _thing;
    private readonly string _pers;
    private readonly string _text;
    private readonly Vector2 _arrowOffset;
    private SpokenHeadWnd _wnd;

    public TutorWaitConstruct(JSONNode node)
    {
        // Matched against the Id of the user's things, not against the map avatar table.
        _thing = node.GetKey("Thing", string.Empty);
        _pers = node.GetKey("Pers", string.Empty);
        _text = node.GetKey("Text", string.Empty);
        _arrowOffset = (Vector2)node.GetVector("ArrowOffset", Vector3.zero);
    }

    public override void DoStart()
    {
        base.DoStart();
        _wnd = ScreenManager.CurManager.GetScreen<SpokenHeadWnd>("spoken_head");
        // Uses a fixed direction 3. ArrowOffset is passed straight in as the arrow position, with
        // no world-to-screen conversion.
        _wnd.SetupTips(3, _pers, _text, _arrowOffset);
        _wnd.OnShow();
    }

    public override bool IsFinished()
    {
        // Finished once the first owned thing with this Id has Timer 0. While no such thing exists
        // the step keeps waiting.
        DbMapObjAvatar thing = DataStorage.User.Things.FirstOrDefault(x => x.Id == _thing);
        if (thing != null && thing.Timer == 0)
        {
            return true;
        }

        return false;
    }
}


/// <summary>
/// Ожидает когда завершится крафт вещи из списка
/// </summary>
class TutorWaitCraft : TutorAction
{
    /// <summary>
    /// Avatar ids of the things to craft; each one is also looked up in DataStorage.MapAvatars and
    /// on the grid.
    /// </summary>
    private readonly JSONArray _things;
    private readonly string _pers;
    private readonly string _text;
    private readonly Vector2 _arrowOffset;
    private SpokenHeadWnd _wnd;
    /// <summary>
    /// Set by IsFinished to the first thing not yet crafted, and cleared while the mouse button is
    /// held. DoUpdate hides the window while it is null.
    /// </summary>
    private Transform _targetView;
    /// <summary>
    /// Current finger animation. It is stopped before a new one is created so that two sequences
    /// never move the finger at once.
    /// </summary>
    private TweenSequence _anims;
    /// <summary>
    /// Finger timer: -1 means idle. While the seed panel is open it counts down and is reset to 3
    /// each time the finger is shown.
    /// </summary>
    private float _fingerTimer = -1;

    public TutorWaitCraft(JSONNode node)
    {
        _things = node.GetArray("Things");

        _pers = node.GetKey("Pers", string.Empty);
        _text = node.GetKey("Text", string.Empty);
        _arrowOffset = (Vector2)node.GetVector("ArrowOffset", Vector3.zero);
    }

    public override void DoStart()
    {
        base.DoStart();

        _wnd = ScreenManager.CurManager.GetScreen<SpokenHeadWnd>("spoken_head");
        _wnd.Visible = false;
    }

    public override bool IsFinished()
    {
        // Stays true only if every listed thing has a craft entry, so an empty list finishes at
        // once.
        bool res = true;
        int foundIndex = -1;
        for (int i = 0; i < _things.Count; i++)
        {
            string thing = _things[i].Value;
            UserCraft craft = DataStorage.User.Crafts.FirstOrDefault(x => x.Avatar == thing);
            if (craft == null)
            {
                res = false;
                // Only the first missing thing becomes the target. Example: with [A, B, C] where
                // only A is crafted, the target is B, and A's view name is removed from the valid
                // touches.
                if (foundIndex < 0)
                {
                    foundIndex = i;
                    DbMapObjAvatar m = DataStorage.MapAvatars[thing];
                    _targetView = FarmContext.Grid.GetView(m).transform;
                }
            }
            else
            {
                MapObjView v = FarmContext.Grid.GetView(DataStorage.MapAvatars[thing]);
                // Each poll drops the name of every crafted thing's view from
                // ScreenManager.ValidTouch, so those objects stop accepting tutorial touches.
                ScreenManager.ValidTouch.Remove(v.name);
            }
        }

        // Holding the button hides the tip; the next poll after release picks the target again.
        if (Input.GetMouseButton(0))
        {
            _targetView = null;
        }

        return res;
    }

    /// <summary>
    /// Same direction, offset and clamping rules as TutorTips.DoUpdate, but always with the single
    /// text.
    /// </summary>
    private void ShowTips()
    {
        //вычисляем сторону экрана где находится цель
        Vector3 p = Camera.main.WorldToViewportPoint(_targetView.position);
        int dir = 0;
        if (p.y > 0.8f)
        {
            if (p.x < 0.4f)
                dir = 3;
            else if (p.x > 0.6f)
                dir = 1;
            else
                dir = 2;
        }
        else if (p.y < 0.2f)
        {
            if (p.x < 0.4f)
                dir = 5;
            else if (p.x > 0.6f)
                dir = 7;
            else
                dir = 6;
        }
        else if (p.x < 0.4f)
        {
            dir = 4;
        }

        //масмтабируем контейнер подсказки для различных разрешений экрана
        CanvasScaler scaler = ScreenManager.CurManager.GetComponent<CanvasScaler>();

        //переводим смещения стрелки подсказки в локальные координаты
        int scrW = Screen.width;
        int scrH = Screen.height;

        Vector2 arrowPos = Camera.main.WorldToScreenPoint(_targetView.position);

        Vector2 arrowShift = _arrowOffset;
        if (dir > 2 && dir < 6)
        {
            arrowShift.x = -_arrowOffset.x;
        }
        arrowPos += arrowShift * Screen.height / scaler.referenceResolution.y;

        //чтобы стрелка не уходила за края экрана, клиппим ее позицию
        arrowPos.x = Mathf.Max(0, arrowPos.x);
        arrowPos.x = Mathf.Min(scrW, arrowPos.x);
        arrowPos.y = Mathf.Max(0, arrowPos.y);
        arrowPos.y = Mathf.Min(scrH, arrowPos.y);

        RectTransformUtility.ScreenPointToLocalPointInRectangle(_wnd.GetComponent<RectTransform>(), arrowPos, Camera.main, out arrowPos);

        _wnd.SetupTips(dir, _pers, _text, arrowPos);

        // Called every frame while the seed panel is closed, so the window is reshown even if
        // something else hid it.
        _wnd.OnShow();
    }

    public override void DoUpdate()
    {
        base.DoUpdate();

        // With the seed panel closed, the arrow tip is redrawn and the timer armed at 0.3. With
        // the panel open, the finger appears 0.3 s later and then every 3 s.
        if (_targetView != null)
        {
            bool vis = FarmContext.FarmVision.GetNode("seed").activeSelf;
            if (!vis)
            {
                ShowTips();
                _fingerTimer = 0.3f;
            }
            else
            {

                // The -0.5 threshold tells the idle value -1 apart from a running countdown. A
                // running countdown only drops slightly below zero before it is reset to 3.
                if (_fingerTimer > -0.5f)
                {
                    _fingerTimer -= Time.deltaTime;
                    if (_fingerTimer < 0)
                    {
                        _fingerTimer = 3f;
                        ShowFinger();
                    }
                }
                else
                {
                    // Coming from idle, the countdown starts at 0.3 instead of showing the finger
                    // right away.
                    _fingerTimer = 0.3f;
                }
            }
        }
        else
        {
            // No target: no missing thing was found, or the button is held.
            _wnd.Visible = false;
            _fingerTimer = -1;
        }
    }

    private void ShowFinger()
    {
        GameObject go = FarmContext.FarmVision.GetNode("seed");
        // Start point is the world position of the first seed button on the seed panel.
        Vector3 b = Helper.GetChild<SeedItem>(go, "btn_seed0").transform.position;
        _wnd.SetupFinger(b);
        _wnd.OnShow();
        // End point is the target cell's centre. It is projected to the screen and then back onto
        // the window's plane, so the finger moves in the window's space.
        Vector2 a1 = (Vector2)Camera.main.WorldToScreenPoint(_targetView.position + FarmContext.Grid.GetCellCenterOffset());
        Vector3 a2;
        RectTransformUtility.ScreenPointToWorldPointInRectangle(_wnd.GetComponent<RectTransform>(), a1, Camera.main, out a2);

        if (_anims != null) _anims.Stop();
        Transform t = _wnd.GetFinger().transform;
        // The finger moves from the button to the cell in 0.8 s each, then stays at the cell for
        // 0.2 s.
        _anims = new TweenSequence()
                    .Add(new TweenMoveTo(0.8f, t, b))
                    .Add(new TweenMoveTo(0.8f, t, a2))
                    .Add(new TweenMoveTo(0.2f, t, a2));
    }
}


/// <summary>
/// Ожидает когда завершится сбор вещи из списка
/// </summary>
class TutorWaitGather : TutorAction
{
    private readonly JSONArray _things;
    private readonly string _pers;
    private readonly string _text;
    private readonly Vector2 _arrowOffset;
    private SpokenHeadWnd _wnd;
    private Transform _targetView;
    private TweenSequence _anims;
    private float _fingerTimer = -1;

    public TutorWaitGather(JSONNode node)
    {
        // Avatar ids to gather; a thing counts as gathered once it no longer has a craft entry.
        _things = node.GetArray("Things");

        _pers = node.GetKey("Pers", string.Empty);
        _text = node.GetKey("Text", string.Empty);
        _arrowOffset = (Vector2)node.GetVector("ArrowOffset", Vector3.zero);
    }

    public override void DoStart()
    {
        base.DoStart();

        _wnd = ScreenManager.CurManager.GetScreen<SpokenHeadWnd>("spoken_head");
        _wnd.Visible = false;
    }

    public override bool IsFinished()
    {
        // The reverse of TutorWaitCraft: finished only when no listed thing has a craft left. The
        // first thing that still has one becomes the target.
        bool res = true;
        int foundIndex = -1;
        for (int i = 0; i < _things.Count; i++)
        {
            string thing = _things[i].Value;
            UserCraft craft = DataStorage.User.Crafts.FirstOrDefault(x => x.Avatar == thing);
            if (craft != null)
            {
                res = false;
                if (foundIndex < 0)
                {
                    foundIndex = i;
                    DbMapObjAvatar m = DataStorage.MapAvatars[thing];
                    _targetView = FarmContext.Grid.GetView(m).transform;
                }
            }
            else
            {
                MapObjView v = FarmContext.Grid.GetView(DataStorage.MapAvatars[thing]);
                // Gathered things drop out of ScreenManager.ValidTouch in the same way crafted
                // things do in TutorWaitCraft.
                ScreenManager.ValidTouch.Remove(v.name);
            }
        }

        if (Input.GetMouseButton(0))
        {
            _targetView = null;
        }

        return res;
    }

    /// <summary>
    /// Same placement rules as TutorTips.DoUpdate, with the single text.
    /// </summary>
    private void ShowTips()
    {
        //вычисляем сторону экрана где находится цель
        Vector3 p = Camera.main.WorldToViewportPoint(_targetView.position);
        int dir = 0;
        if (p.y > 0.8f)
        {
            if (p.x < 0.4f)
                dir = 3;
            else if (p.x > 0.6f)
                dir = 1;
            else
                dir = 2;
        }
        else if (p.y < 0.2f)
        {
            if (p.x < 0.4f)
                dir = 5;
            else if (p.x > 0.6f)
                dir = 7;
            else
                dir = 6;
        }
        else if (p.x < 0.4f)
        {
            dir = 4;
        }

        //масмтабируем контейнер подсказки для различных разрешений экрана
        CanvasScaler scaler = ScreenManager.CurManager.GetComponent<CanvasScaler>();

        //переводим смещения стрелки подсказки в локальные координаты
        int scrW = Screen.width;
        int scrH = Screen.height;

        Vector2 arrowPos = Camera.main.WorldToScreenPoint(_targetView.position);

        Vector2 arrowShift = _arrowOffset;
        if (dir > 2 && dir < 6)
        {
            arrowShift.x = -_arrowOffset.x;
        }
        arrowPos += arrowShift * Screen.height / scaler.referenceResolution.y;

        //чтобы стрелка не уходила за края экрана, клиппим ее позицию
        arrowPos.x = Mathf.Max(0, arrowPos.x);
        arrowPos.x = Mathf.Min(scrW, arrowPos.x);
        arrowPos.y = Mathf.Max(0, arrowPos.y);
        arrowPos.y = Mathf.Min(scrH, arrowPos.y);

        RectTransformUtility.ScreenPointToLocalPointInRectangle(_wnd.GetComponent<RectTransform>(), arrowPos, Camera.main, out arrowPos);

        _wnd.SetupTips(dir, _pers, _text, arrowPos);

        _wnd.OnShow();
    }

    public override void DoUpdate()
    {
        base.DoUpdate();

        if (_targetView != null)
        {
            // Same timing as TutorWaitCraft.DoUpdate, but driven by the "gather" panel.
            bool vis = FarmContext.FarmVision.GetNode("gather").activeSelf;
            if (!vis)
            {
                ShowTips();
                _fingerTimer = 0.3f;
            }
            else
            {

                if (_fingerTimer > -0.5f)
                {
                    _fingerTimer -= Time.deltaTime;
                    if (_fingerTimer < 0)
                    {
                        _fingerTimer = 3f;
                        ShowFinger();
                    }
                }
                else
                {
                    _fingerTimer = 0.3f;
                }
            }
        }
        else
        {
            _wnd.Visible = false;
            _fingerTimer = -1;
        }
    }

    private void ShowFinger()
    {
        GameObject go = FarmContext.FarmVision.GetNode("gather");
        // Start point is the gather button instead of a seed button.
        Vector3 b = Helper.GetChild<Button>(go, "btn_gather").transform.position;
        _wnd.SetupFinger(b);
        _wnd.OnShow();
        Vector2 a1 = (Vector2)Camera.main.WorldToScreenPoint(_targetView.position + FarmContext.Grid.GetCellCenterOffset());
        Vector3 a2;
        RectTransformUtility.ScreenPointToWorldPointInRectangle(_wnd.GetComponent<RectTransform>(), a1, Camera.main, out a2);

        if (_anims != null) _anims.Stop();
        Transform t = _wnd.GetFinger().transform;
        _anims = new TweenSequence()
                    .Add(new TweenMoveTo(0.8f, t, b))
                    .Add(new TweenMoveTo(0.8f, t, a2))
                    .Add(new TweenMoveTo(0.2f, t, a2));
    }
}


/// <summary>
/// Пауза
/// </summary>
class TutorWaiting : TutorAction
{
    private float _timer;

    public TutorWaiting(JSONNode node)
    {
        // Seconds to wait; 999 when "Timer" is missing.
        _timer = node.GetFloat("Timer", 999f);
    }

    public override void DoUpdate()
    {
        base.DoUpdate();
        // Time only passes in DoUpdate. With Timer 0 the step ends after its first update, when
        // the value drops below zero.
        _timer -= Time.deltaTime;
    }

    public override bool IsFinished()
    {
        if (_timer < 0)
            return true;
        // Exactly zero counts as not finished, since the check is strictly below zero.
        return false;
    }
}


/// <summary>
/// Ожидает победы на уровне три в ряд
/// </summary>
class TutorWaitM3Win : TutorAction
{
    private bool _isFinished;

    public TutorWaitM3Win(JSONNode node)
    {

    }

    public override bool IsFinished()
    {
        return _isFinished;
    }

    /// <summary>
    /// The flag is never reset, so once an M3Win event arrives the step stays finished.
    /// </summary>
    public override void OnEvent(TutorEvent evnt)
    {
        base.OnEvent(evnt);
        if (evnt == TutorEvent.M3Win)
        {
            _isFinished = true;
        }
    }
}


/// <summary>
/// Ожидает когда активируется нужная сцена
/// </summary>
class TutorWaitScene : TutorAction
{
    private readonly string _scene;
    private bool _finished;

    public TutorWaitScene(JSONNode node)
    {
        _scene = node.GetKey("Scene", string.Empty);
    }

    public override bool IsFinished()
    {
        return _finished;
    }

    public override void DoUpdate()
    {
        // Recomputed every update without base.DoUpdate. IsFinished reports false until the first
        // update has run.
        _finished = SceneManager.GetActiveScene().name == _scene;
    }
}


/// <summary>
/// Ожидает когда на экран выйдет окно с нужным именем
/// </summary>
class TutorWaitScreen : TutorAction
{
    private readonly string _name;

    public TutorWaitScreen(JSONNode node)
    {
        _name = node.GetKey("Screen", string.Empty);
    }

    public override bool IsFinished()
    {
        // With no manager or no current screen the step keeps waiting.
        if (ScreenManager.CurManager != null && ScreenManager.CurManager.CurScreen != null)
        {
            return ScreenManager.CurManager.CurScreen.name == _name;
        }
        return false;
    }
}


/// <summary>
/// Ожидает когда в магазине будет указанный объект
/// </summary>
class TutorWaitShop : TutorAction
{
    private readonly string _mapObj;
    private DbMapObj _params;

    public TutorWaitShop(JSONNode node)
    {
        _mapObj = node.GetKey("MapObj", string.Empty);
    }

    public override void DoStart()
    {
        base.DoStart();
        // Looked up once at start; IsFinished reads only this cached entry.
        _params = DataStorage.MapObjs[_mapObj];
    }

    public override bool IsFinished()
    {
        // Finished when the user's level reaches the required level, e.g. NeedLevel 5 with user
        // level 5.
        return _params.Required.NeedLevel <= DataStorage.User.Level;
    }
}

/// <summary>
/// Ожидает когда в магазине на активном элементе окажется указанный объект
/// </summary>
class TutorWaitShopScroller : TutorSpokenHead
{
    readonly string _id;
    ShopWnd _shopWnd;
    SpokenHeadWnd _wnd;
    float _fingerTimer = 0.3f;
    TweenSequence _anims;

    public TutorWaitShopScroller(JSONNode node)
        : base(node)
    {
        _id = node.GetKey("MapObj", string.Empty);
    }

    public override void DoStart()
    {
        base.DoStart();
        _shopWnd = ScreenManager.CurManager.GetScreen<ShopWnd>("shop");
        _wnd = ScreenManager.CurManager.GetScreen<SpokenHeadWnd>("spoken_head");
    }

    public override bool IsFinished()
    {
        // Finished when the shop's current item carries the requested MapObj id.
        var curItem = _shopWnd.GetCurItem();
        if (curItem != null && curItem.Model.Id == _id)
        {
            return true;
        }

        return false;
    }

    private void ShowFinger()
    {
        Vector3 a = _shopWnd.transform.position;
        // Only the sign of item 1's horizontal offset from the window centre is used; the swipe
        // always spans 2.5 units.
        Vector3 b = _shopWnd.GetItem(1).position - a;
        if (b.x > 0)
        {
            // Example: if item 1 lies to the right, the finger starts at centre.x + 2.5 and is
            // pulled back to the centre.
            b = a;
            b.x += 2.5f;
        }
        else
        {
            b = a;
            b.x -= 2.5f;
        }

        Image finger = _wnd.GetFinger();
        finger.enabled = true;
        finger.transform.position = b;
        if (_anims != null) _anims.Stop();
        // The first tween targets the point the finger already sits on, so it acts as a 1.1 s
        // pause before the 0.8 s move to the centre.
        _anims = new TweenSequence()
                    .Add(new TweenMoveTo(1.1f, finger.transform, b))
                    .Add(new TweenMoveTo(0.8f, finger.transform, a));
    }

    public override void DoUpdate()
    {
        base.DoUpdate();

        // While the player is not touching, the countdown shows the finger 0.3 s after start and
        // then every 3 s.
        if (!Input.GetMouseButton(0))
        {
            // After a swipe, the timer resets to 3, so the finger is hidden again once less than 1
            // s remains, roughly 2 s later.
            if (_fingerTimer < 1f)
            {
                _wnd.HideFinger();
            }

            if (_fingerTimer > -0.5f)
            {
                _fingerTimer -= Time.deltaTime;

                if (_fingerTimer < 0)
                {
                    _fingerTimer = 3f;
                    ShowFinger();
                }
            }
        }
        else
        {
            // Touching hides the finger and restarts the short countdown.
            _wnd.HideFinger();
            _fingerTimer = 0.3f;
        }
    }
}

/// <summary>
/// Следить за камерой во время входа или выхода корабля
/// </summary>
class TutorWatchShip : TutorAction
{
    readonly string _pers;
    readonly string _text;
    readonly Vector2 _arrowOffset;

    Vector3 _from;
    CameraZoom _camera;
    SpokenHeadWnd _wnd;
    Transform _targetView;
    bool _isFinished;

    public TutorWatchShip(JSONNode node)
    {
        _pers = node.GetKey("Pers", string.Empty);
        _text = node.GetKey("Text", string.Empty);
        _arrowOffset = (Vector2)node.GetVector("ArrowOffset", Vector3.zero);
    }

    public override void DoStart()
    {
        base.DoStart();

        _wnd = ScreenManager.CurManager.GetScreen<SpokenHeadWnd>("spoken_head");
        // Direction 4 with the arrow hidden shows only the character and text.
        _wnd.SetupTips(4, _pers, _text, _arrowOffset);
        _wnd.OnShow();
        _wnd.HideArrow();
        // Camera position that the per-frame smoothing starts from.
        _from = Camera.main.transform.position;
    }

    public override bool IsFinished()
    {
        return _isFinished;
    }

    public override void DoUpdate()
    {
        base.DoUpdate();

        GameObject start = FarmContext.Boat.Controller.BoatStartToWork;
        GameObject end = FarmContext.Boat.Controller.BoatEndToWork;
        // The && parts bind first. The camera follows during the first half of the arrival spline
        // or the second half of the departure spline.
        if (start.activeSelf && FarmContext.Boat.Controller.SplineStart.GetCurPos() < 0.5f
                || end.activeSelf && FarmContext.Boat.Controller.SplineEnd.GetCurPos() > 0.5f)
        {
            // The ray through the screen centre finds the ground point in view, and the camera is
            // shifted by that point's offset to the ship.
            Ray ray = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
            RaycastHit info;
            if (FarmContext.Ground.Raycast(ray, out info, 2000f))
            {
                Transform parent = start.activeSelf ? start.transform : end.transform;
                Vector3 newPos = _from + parent.position - info.point;
                // Moves a 5*deltaTime share of the way each frame, about 8% at 60 fps. A frame
                // longer than 0.2 s jumps straight to the goal, because Lerp clamps its factor to
                // 1.
                Camera.main.transform.position = Vector3.Lerp(_from, newPos, 5f * Time.deltaTime);
                _from = Camera.main.transform.position;
            }
        }

        // Finished when the departing ship has covered 95% of its spline.
        _isFinished = end.activeSelf && FarmContext.Boat.Controller.SplineEnd.GetCurPos() > 0.95f;
    }
}

class TutorAnalitics : TutorAction
{
    readonly string _eventName;
    readonly string _eventArg;
    readonly float _eventVal;

    public TutorAnalitics(JSONNode node)
    {
        _eventName = node.GetKey("Event", string.Empty);
        _eventArg = node.GetKey("Arg", string.Empty);
        // Empty strings and 0 are the defaults when keys are missing.
        _eventVal = node.GetFloat("Value", 0);
    }

    public override void DoStart()
    {
        base.DoStart();
    }
}

class TutorFinishDopTutor : TutorAction
{
    readonly DopTutors _type;
    readonly DopTutors _next;

    public TutorFinishDopTutor(JSONNode node)
    {
        // "Type" is marked completed; "RunTutor" names an optional extra tutorial to start
        // afterwards.
        _type = node.GetEnum<DopTutors>("Type", DopTutors.None);
        _next = node.GetEnum<DopTutors>("RunTutor", DopTutors.None);
    }

    public override void DoStart()
    {
        base.DoStart();
        // Marks the current one completed before starting the next.
        Tutorial.SetDopTutorCompleted(_type);

        if (_next != DopTutors.None)
        {
            Tutorial.Instance.RunDopTutor(_next);
        }
    }
}

class TutorFinishTaskHint : TutorAction
{
    public TutorFinishTaskHint(JSONNode node)
    {
    }

    public override void DoStart()
    {
        base.DoStart();
        // Ends the task hint on the running tutorial instance.
        Tutorial.Instance.FinishTaskHint();
    }
}


/// <summary>
/// Скрывает указанные элементы интерфейса
/// </summary>
class TutorHideUi : TutorAction
{
    /// <summary>
    /// Objects hidden by the latest TutorHideUi step. It is static so that TutorShowUi and later
    /// hide steps can reach them.
    /// </summary>
    public static List<GameObject> HidedElements = new List<GameObject>();

    bool _finished;
    readonly List<string> _elements = new List<string>();

    public TutorHideUi(JSONNode node)
    {
        JSONArray elements = node.GetArray("Elements");
        for (int i = 0; i < elements.Count; i++)
        {
            _elements.Add(elements[i].Value);
        }
    }

    public override bool IsFinished()
    {
        return _finished;
    }

    public override void DoStart()
    {
        base.DoStart();

        // Without a current screen nothing happens, and DoUpdate keeps retrying every frame until
        // it can run.
        if (ScreenManager.CurManager != null && ScreenManager.CurManager.CurScreen != null)
        {
            // Reactivates the previously hidden set first, so each hide step replaces it. Example:
            // hiding [A, B] and then [C] shows A and B again and leaves only C hidden.
            foreach (var item in HidedElements)
            {
                if (item != null)
                    item.SetActive(true);
            }
            HidedElements = new List<GameObject>();

            foreach (string e in _elements)
            {
                // Looked up by name under the screen manager; names that are not found are
                // skipped.
                RectTransform rt = Helper.GetChild<RectTransform>(ScreenManager.CurManager.gameObject, e);
                if (rt != null)
                {
                    HidedElements.Add(rt.gameObject);
                    rt.gameObject.SetActive(false);
                }
            }
            _finished = true;
        }
    }

    public override void DoUpdate()
    {
        base.DoUpdate();
        if (!_finished)
        {
            // Retries the whole start logic until a screen has been available once.
            DoStart();
        }
    }
}


/// <summary>
/// Переходит к указанному этапу обучения
/// </summary>
class TutorJump : TutorAction
{
    readonly string _next;
    bool _finished;

    public TutorJump(JSONNode node)
    {
        _next = node.GetKey("Jump", string.Empty);
    }

    public override bool IsFinished()
    {
        return _finished;
    }

    public override void DoUpdate()
    {
        base.DoUpdate();
        // The jump happens only once, on the first update; afterwards the step just reports
        // finished.
        if (_finished) return;

        Tutorial.Instance.Jump(_next);

        _finished = true;
    }
}


class TutorSaveProgress : TutorAction
{
    public TutorSaveProgress(JSONNode node)
    {
    }

    public override void DoStart()
    {
        base.DoStart();
        TutorStage next = Tutorial.Instance.GetNextStage();
    }
}


/// <summary>
/// Снова показывает скрытые элементы интерфейса
/// </summary>
class TutorShowUi : TutorAction
{
    List<string> _elements = new List<string>();

    public TutorShowUi(JSONNode node)
    {
        JSONArray elements = node.GetArray("Elements");
        for (int i = 0; i < elements.Count; i++)
        {
            _elements.Add(elements[i].Value);
        }
    }

    public override void DoStart()
    {
        base.DoStart();

        // Reveals only the named objects and removes them from the shared list; other hidden
        // objects stay hidden, and unknown names are ignored.
        foreach (var element in _elements)
        {
            // Takes the first hidden object with that name.
            GameObject w = TutorHideUi.HidedElements.FirstOrDefault(x => x.name == element);
            if (w != null)
            {
                TutorHideUi.HidedElements.Remove(w);
                w.SetActive(true);
            }
        }
    }
}
