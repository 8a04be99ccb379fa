/*
 * Pairs three boost buttons with three effect objects by position, both found as children in
 * Awake, and hides the effects at start. When a button reports use, OnUse finds its slot and
 * passes the button and the effect at the same slot to OnUseBoost. Setup gives each slot its
 * resource key, and CancelBoost unselects the slot whose Res matches.
 */
using UnityEngine;
using UnityEngine.Events;

class BoostsPanel : ExtMonoBeh
{
    private readonly BoostItem[] _boosts = new BoostItem[3];
    private readonly BoostFx[] _boostFxs = new BoostFx[3];
    public UnityAction<BoostItem, BoostFx> OnUseBoost = delegate { };

    void Awake()
    {
        for (int i = 0; i < _boosts.Length; ++i)
        {
            _boosts[i] = GetChild<BoostItem>("btn_buster" + i);
            _boosts[i].OnUse += OnUse;

            _boostFxs[i] = GetChild<BoostFx>("boost_fx" + i);
            _boostFxs[i].Visible = false;
        }
    }

    void OnUse(BoostItem boost)
    {
        // Slot i's button always pairs with effect i, so both arrays must keep the same order.
        int idx = System.Array.IndexOf(_boosts, boost);
        OnUseBoost(boost, _boostFxs[idx]);
    }

    public void Setup()
    {
        _boosts[0].Setup("sunburst");
        _boosts[1].Setup("thunderHammer");
        _boosts[2].Setup("pyrotechnics");
    }

    public void CancelBoost(DbResParam boost)
    {
        for (int i = 0; i < _boosts.Length; ++i)
            if (_boosts[i].Res == boost)
            {
                _boosts[i].UnSelect();
                break;
            }
    }
}
