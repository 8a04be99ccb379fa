/*
 * Flies one xp icon per point toward "exp_bar". Add(count) appends count entries of 1 instead of
 * using GetCounts, and Add() walks them with _index, attaching a clone of the exp bar's trail
 * effect to each icon. Each landing adds exactly 1 to the bar. Spawning follows the usual 0.2
 * second Update timer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
 
public class IncXp : IncComponent
{
    private Vector3 _position;
    private Vector2 _size;
    private Sprite _spriteIcon;
    private int _index;
    private float _timeInterval;
    private List<int> _counts = new List<int>();
    private float _timeIntervalMax = 0.2f;
    private bool _isWork = true;
    private List<GameObject> _flyCouns = new List<GameObject>();

    public IncXp(int count)
    {
        Add(count);
    }

    public IncXp(Vector3 pos, Vector2 size, int count)
    {
        _position = pos;
        _size = size;
        Debug.Log("pos := " + _position + " size := " + size);
        Add(count);
    }

    public void Add(int count)
    {
        // Unlike the other Inc components, entries are appended and _index is never reset. For
        // example, Add(3) followed by Add(2) gives five entries, and spawning resumes at index 3.
        for (int i = 0; i < count; i++)
        {
            _counts.Add(1);
        }
        string spriteName = DataStorage.Resources["xp"].Graphics.Icon;
        Debug.Log("sprite name := " + spriteName);
        _spriteIcon = ResStorage.GetSprite(spriteName);
        _isWork = true;
        Add();
    }

    public void Add()
    {
        SoundExtention.PlaySound(ScreenManager.CurManager.gameObject, string.Empty, "diamond_shine");
        int count = _counts[_index];
        GameObject created = EffectScene.Instance.CreateImage(_spriteIcon, _position, _size, "xp",
            delegate(GameObject go)
            {
                theGame.TheGame.GetComponent<Gui.GuiScene>().AddToGuiComponent("exp_bar", 1);
                _flyCouns.Remove(go);
                SoundExtention.PlaySound(ScreenManager.CurManager.gameObject, string.Empty, "resource_fly");
            });


        ExpItem item = theGame.TheGame.GetComponent<Gui.GuiScene>().
            GetGuiComponent("exp_bar") as ExpItem;
        // The cloned trail is parented to the flying icon, so it moves along with it.
        if (created != null)
            Helper.Clone(item.GetEffectTrail(), created.transform).SetActive(true);
        _flyCouns.Add(created);
        _index++;
        // Spawning stops once every entry has spawned an icon. It does not depend on how many
        // icons have landed.
        if (_index >= _counts.Count)
        {
            _isWork = false;
        }
    }

    public override void Update()
    {
        if (!_isWork) return;
        _timeInterval += Time.deltaTime;
        if (_timeInterval >= _timeIntervalMax)
        {
            _timeInterval = 0;
            Add();
        }
    }
}
