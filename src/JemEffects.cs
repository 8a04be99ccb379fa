/*
 * Shows the visual for one board element by switching a set of child effect objects on or off.
 * Awake hides everything; Setup hides everything again and then turns on only the objects that
 * match the given Elements value, so at most a few overlays show at once. SetupCombo and
 * ShowTeleport add effects on top, and they must be called after Setup, because Setup's HideAll
 * turns the combo and both teleport objects off. When _water is not assigned, Awake and Setup do
 * nothing, while SetupCombo and ShowTeleport have no such check.
 */
using UnityEngine;

public class JemEffects : ExtMonoBeh
{
    [SerializeField] private GameObject _water;
    [SerializeField] private GameObject _metal;
    [SerializeField] private GameObject _fire;
    [SerializeField] private GameObject _dirt;
    [SerializeField] private GameObject _grass;
    [SerializeField] private GameObject _bomb_3x3;
    [SerializeField] private GameObject _bomb_5x5;
    [SerializeField] private GameObject _bush1Hp;
    [SerializeField] private GameObject _bush2Hp;
    [SerializeField] private GameObject _box;
    [SerializeField] private GameObject _chain;
    [SerializeField] private GameObject _select;
    [SerializeField] private ComboFx _combo;
    [SerializeField] private AnimSpriteFx _nut;
    [SerializeField] private AnimSpriteFx _ice2hp;
    [SerializeField] private AnimSpriteFx _ice1hp;
    [SerializeField] private GameObject _teleportIn;
    [SerializeField] private GameObject _teleportOut;
    [SerializeField] private AnimSpriteFx _granite2hp;
    [SerializeField] private AnimSpriteFx _granite1hp;
    [SerializeField] private GameObject _boxGreen;
    [SerializeField] private GameObject _boxBlue;
    [SerializeField] private GameObject _boxYellow;
    [SerializeField] private GameObject _boxBrown;
    [SerializeField] private GameObject _boxRed;
    [SerializeField] private GameObject _honey;
    [SerializeField] private GameObject _dirth;
    /// <summary>
    /// A newly created cell shows no effect until Setup is called.
    /// </summary>
    private void Awake()
    {
        HideAll();
    }
    private void HideAll()
    {
        // _water is the only reference checked here; when it is unassigned, the method returns
        // before any other field is read.
        if (_water == null) return;
        
        _water.SetActive(false);
        _metal.SetActive(false);
        _fire.SetActive(false);
        _dirt.SetActive(false);
        _grass.SetActive(false);
        _bomb_3x3.SetActive(false);
        _bomb_5x5.SetActive(false);
        _bush1Hp.SetActive(false);
        _bush2Hp.SetActive(false);
        _box.SetActive(false);
        _chain.SetActive(false);
        _select.SetActive(false);
        // ComboFx and AnimSpriteFx are hidden through their Visible property rather than through
        // SetActive.
        _combo.Visible = false;
        _nut.Visible = false;
        _ice2hp.Visible = false;
        _ice1hp.Visible = false;
        _teleportIn.SetActive(false);
        _teleportOut.SetActive(false);
        _granite2hp.Visible = false;
        _granite1hp.Visible = false;
        _boxGreen.SetActive(false);
        _boxBlue.SetActive(false);
        _boxBrown.SetActive(false);
        _boxYellow.SetActive(false);
        _boxRed.SetActive(false);
        _honey.SetActive(false);
        _dirth.SetActive(false);
    }
    /// <summary>
    /// Each object's state is recomputed from content on every call, so calls can repeat in any
    /// order. For example, Setup(Elements.Blue) leaves only _water active; Setup(Elements.None)
    /// leaves only _select active.
    /// </summary>
    public void Setup(Elements content)
    {
        if (_water == null) return;
        HideAll();
        // In the bush case the five colour objects stay off from HideAll, so a bush never shows a
        // colour underneath it.
        if (content == Elements.Bush1Hp || content == Elements.Bush2Hp)
        {
            _bush1Hp.SetActive(content == Elements.Bush1Hp);
            _bush2Hp.SetActive(content == Elements.Bush2Hp);
        }
        else
        {
            _water.SetActive(content == Elements.Blue);
            _grass.SetActive(content == Elements.FirstColor);
            _dirt.SetActive(content == Elements.Brown);
            _metal.SetActive(content == Elements.Yellow);
            _fire.SetActive(content == Elements.Red);
            _bush1Hp.SetActive(false);
            _bush2Hp.SetActive(false);
        }
        _select.SetActive(content == Elements.None);
        _bomb_3x3.SetActive(content == Elements.SmallBomb);
        _bomb_5x5.SetActive(content == Elements.BigBomb);
        // Box2Hp and Box1Hp share one object, so a hit that turns the 2-hit-point box into the
        // 1-hit-point box gives no visible change here.
        _box.SetActive(content == Elements.Box2Hp || content == Elements.Box1Hp);
        _chain.SetActive(content == Elements.Chain1Hp);
        // The combo effect is always hidden by Setup; only SetupCombo turns it on.
        _combo.Visible = false;
        _nut.Visible = content == Elements.Nut;
        _ice1hp.Visible = content == Elements.Ice1Hp;
        _ice2hp.Visible = content == Elements.Ice2Hp;
        _granite1hp.Visible = content == Elements.Granite1Hp;
        _granite2hp.Visible = content == Elements.Granite2Hp;
        // Unlike the other coloured boxes, the green box also shows for FirstColorBox instead of a
        // GreenBox1Hp value.
        _boxGreen.SetActive(content == Elements.GreenBox2Hp || content == Elements.FirstColorBox);
        _boxBlue.SetActive(content == Elements.BlueBox2Hp || content == Elements.BlueBox1Hp);
        _boxYellow.SetActive(content == Elements.YellowBox2Hp || content == Elements.YellowBox1Hp);
        _boxRed.SetActive(content == Elements.RedBox2Hp || content == Elements.RedBox1Hp);
        _boxBrown.SetActive(content == Elements.BrownBox2Hp || content == Elements.BrownBox1Hp);
        _honey.SetActive(content == Elements.Honey);
        // LastColorBox is drawn by _dirth; M3BkgCell.UpdateContent uses the same element to set
        // its IsDirth border state.
        _dirth.SetActive(content == Elements.LastColorBox);
    }
    public void SetupCombo(Vector3 to)
    {
        // The combo stays visible until the next Setup.
        _combo.Visible = true;
        _combo.Setup(to);
    }
    /// <summary>
    /// Each teleport object is set on its own flag, so both, one or neither can show.
    /// </summary>
    public void ShowTeleport(bool inFx, bool outFx)
    {
        _teleportIn.SetActive(inFx);
        _teleportOut.SetActive(outFx);
    }
}
