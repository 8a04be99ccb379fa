using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A resource or map object with an amount, in reward, price and recipe lists: icon ("icon") and
/// amount ("txt_count"). A recipe line shows what the player has against what is needed, red while
/// short.
/// </summary>
public class ResItem : ExtMonoBeh
{
    public Image _icon;
    private Text _count;
    private Graphic[] _graphics = new Graphic[0];

    public bool IsHideAllImage { get; private set; }

    private void Awake()
    {
        _icon = Helper.GetChild<Image>(gameObject, "icon");
        _count = Helper.GetChild<Text>(gameObject, "txt_count");
        _graphics = GetComponentsInChildren<Graphic>(true);
    }

    public void Setup(string id, int val)
    {
        Setup(id, val, false);
    }

    /// <summary>
    /// With showHave the amount reads "have/val" (coloured red while the player has less), as in a
    /// recipe; otherwise just val.
    /// </summary>
    public void Setup(string id, int val, bool showHave)
    {
        DbResParam res;
        _icon.sprite = DataStorage.Resources.TryGetValue(id, out res) ? ResStorage.GetSprite(res.Graphics.Icon) : null;
        if (showHave)
        {
            int have = DataStorage.User.GetRes(id).Val;
            _count.text = have + "/" + val;
            _count.color = have < val ? Color.red : Color.white;
        }
        else
        {
            _count.text = val.ToString();
            _count.color = Color.white;
        }
    }

    /// <summary>
    /// A map object the new level opens in the shop; count is how many more may be bought, 0 for a
    /// newly opened object, which shows no amount.
    /// </summary>
    public void Setup(DbMapObj obj, int count)
    {
        _icon.sprite = ResStorage.GetSprite(obj.Graphics.Icon);
        _count.text = count > 0 ? "+" + count : string.Empty;
        _count.color = Color.white;
    }

    /// <summary>
    /// Hides (true) or shows again every image and text of the item, keeping its place in the list.
    /// </summary>
    public void HideAllImage(bool hide)
    {
        IsHideAllImage = hide;
        for (int i = 0; i < _graphics.Length; i++)
        {
            _graphics[i].enabled = !hide;
        }
    }
}
