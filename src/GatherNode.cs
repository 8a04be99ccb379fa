/*
 * Places a gather prompt over a soil tile and moves it with the tile's world position each physics
 * step. Starting a drag on it calls OnStartGather, which must be assigned first.
 */
using UnityEngine;
using UnityEngine.UI;

internal class GatherNode : ExtMonoBeh
{
    public UnityEngine.Events.UnityAction OnStartGather;

    private RectTransform _self;

    public Soil View { get; private set; }

    private void Awake()
    {
        _self = GetComponent<RectTransform>();
    }

    public void Setup(Soil soil)
    {
        View = soil;
        FixedUpdate();
    }

    private void FixedUpdate()
    {
        var isinside = Helper.MoveGuiToWorld(_self, View.Position);
        if (isinside)
        {
            var bounds = GetChild<Image>("bounds").rectTransform;
            ((FarmContext) ScreenManager.CurManager).AdjustRect(bounds);
        }
    }

    public void OnStartDrag()
    {
        OnStartGather();
    }
}
