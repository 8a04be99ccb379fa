using UnityEngine;

/// <summary>
/// Selectable view for the contest character: Awake caches the "over_hud" child and the collider,
/// Setup receives the renderer object from ContestGiver, and a click opens the rating screen.
/// </summary>
class ContestGiverView : FarmSelectable
{
    private GameObject _view;
    private ContestOverHud _overHud;
    private Collider _collider;

    void Awake()
    {
        _overHud = this.GetChild<ContestOverHud>("over_hud");
        _collider = GetComponent<Collider>();
    }

    public void Setup(GameObject view)
    {
        _view = view;
    }

    void Update()
    {
    }

    public override void OnClick()
    {
        base.OnClick();
        ScreenManager.CurManager.SwitchScreen("rating  1");
    }
}
