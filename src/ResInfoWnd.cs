/*
 * Shows a resource's icon, name and description, taking the resource id from the show tag, and can
 * step through a queue of further ids.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

internal class ResInfoWnd : GuiScreen
{
    private List<string> _resources = new List<string>();
    private Text _name;
    private Text _desc;
    private Image _icon;

    protected override void OnStart()
    {
        base.OnStart();
        _name = GetChild<Text>("txt_name");
        _desc = GetChild<Text>("txt_desc");
        _icon = GetChild<Image>("icon");
    }

    public override void OnShow()
    {
        base.OnShow();
        var res = DataStorage.Resources[ShowTag];
        _icon.sprite = ResStorage.GetSprite(res.Graphics.Icon);
        _name.text = utils.Lang.Get(res.Localized.Name);
        _desc.text = utils.Lang.Get(res.Localized.Desc);
    }

    public void AddRes(string id)
    {
        _resources.Add(id);
    }

    protected override void OnBtnClick(string btn, ClickAction action)
    {
        // While ids are queued, any button shows the next one in the order added instead of
        // closing; only with an empty queue does the base handler run.
        if (_resources.Count > 0)
        {
            ShowTag = _resources[0];
            _resources.RemoveAt(0);
            OnShow();
        }
        else
        {
            base.OnBtnClick(btn, action);
        }
    }
}
