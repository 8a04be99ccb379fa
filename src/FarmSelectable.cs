/*
 * Base class for clickable farm objects. Awake caches the MapObjView on the same object and then
 * calls OnAwake, so subclasses can use View, Avatar and Model there. The virtual members give
 * defaults that subclasses override.
 */
using UnityEngine;

public class FarmSelectable : ExtMonoBeh
{
    public MapObjView View { get; private set; }

    public DbMapObjAvatar Avatar => View.Avatar;
    public DbMapObj Model => View.Avatar.Model;


    public long Timer { get; private set; }

    private void Awake()
    {
        View = GetComponent<MapObjView>();
        OnAwake();
    }

    protected virtual void OnAwake()
    {
    }

    public Vector3 Position => View.Position + FarmContext.Grid.GetCellCenterOffset();

    public Vector3 CenterPosition => View.CenterPosition;

    public Vector3 TopPosition => View.TopPosition + FarmContext.Grid.GetCellCenterOffset();

    public virtual void OnClick()
    {
    }

    public virtual void Refresh()
    {
    }

    public virtual int LeftTime()
    {
        // The default returns the current timestamp itself, not a remaining time.
        return (int) Helper.TimeStamp;
    }

    public virtual void SkipTime()
    {
    }


    public virtual string GetName()
    {
        return "None";
    }
}
