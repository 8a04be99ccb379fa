/*
 * Guides the player to drag the moving object onto one grid cell. It puts the move node and grid
 * into tutor mode for that cell and tells the move node each frame whether the object sits on the
 * target. The step ends on a valid touch or when nothing is being moved, and both paths switch
 * tutor mode off.
 */
using UnityEngine;
using utils;

/// <summary>
/// Действие приказывает пользователю передвинуть предмет в указанную позицию
/// </summary>
internal class TutorMoveBuilding : TutorAction
{
    private readonly Vector2 _validPos;

    private FarmWnd _wnd;
    private MoveNode _move;
    private bool _isFinished;

    public TutorMoveBuilding(JSONNode node)
    {
        _validPos = node.GetVector("ValidPos", Vector3.zero);
    }

    public override void DoStart()
    {
        base.DoStart();

        _wnd = ScreenManager.CurManager.GetScreen<FarmWnd>("farm");
        _move = _wnd.GetNode("move").GetComponent<MoveNode>();
        _move.SetTutorMode(true, false);
        // The vector is rounded to integer cell coordinates, e.g. (3.6, 2.2) gives cell (4, 2).
        FarmContext.Grid.SetTutorMode(true, Mathf.RoundToInt(_validPos.x), Mathf.RoundToInt(_validPos.y));
    }

    public override void DoUpdate()
    {
        base.DoUpdate();

        DbMapObjAvatar movingObj = FarmContext.MoveObj;
        if (movingObj != null)
        {
            // The second argument is true only when both coordinates equal the rounded target.
            _move.SetTutorMode(true, movingObj.Pos.X == Mathf.RoundToInt(_validPos.x) &&
                                                movingObj.Pos.Y == Mathf.RoundToInt(_validPos.y));
        }
    }

    public override void OnValidTouched(string objName)
    {
        base.OnValidTouched(objName);

        _isFinished = true;
        _move.SetTutorMode(false, true);
        FarmContext.Grid.SetTutorMode(false, 0, 0);
    }

    public override bool IsFinished()
    {
        bool t_ret = _isFinished || FarmContext.MoveObj == null;
        if (t_ret)
        {
            _move.SetTutorMode(false, true);
            FarmContext.Grid.SetTutorMode(false, 0, 0);
        }
        
        return t_ret;
    }
}
