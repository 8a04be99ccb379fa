/*
 * Animates a diamond reward as a stream of flying icons. Add(count) splits the amount into chunks
 * with GetCounts and spawns the first icon at once. Update then spawns one more icon every 0.2
 * seconds until each chunk has one. When an icon lands, its chunk is added to "diamond_bar" and
 * removed, so _fly and _counts stay aligned by position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
 
public class IncDiamond : IncComponent
{
    private Vector3 _position;
    private Vector2 _size;
    private Sprite _spriteIcon;
    private float _timeInterval;
    private List<int> _counts = new List<int>();
    private float _timeIntervalMax = 0.2f;
    private bool _isWork = true;
    private List<GameObject> _fly = new List<GameObject>();

    public IncDiamond(int count)
    {
        Add(count);
    }

    public IncDiamond(Vector3 pos, Vector2 size,  int count)
    {
        _position = pos;
        _size = size;
        Add(count);
    }

    public void Add(int count)
    {
        // A new Add(count) replaces the pending chunk list and restarts spawning.
        _counts.Clear();
        _counts.AddRange(GetCounts(count));
        string spriteName = DataStorage.Resources["diamond"].Graphics.Icon;
        _spriteIcon = ResStorage.GetSprite(spriteName);
        _isWork = true;
        Add();
    }

    public void Add()
    {
        SoundExtention.PlaySound(ScreenManager.CurManager.gameObject, string.Empty, "diamond_shine");
        GameObject created = EffectScene.Instance.CreateImage(_spriteIcon, _position, _size, "diamond",
            delegate(GameObject go)
            {
                // The landed icon's position in _fly finds its chunk. Removing from both lists
                // together keeps the remaining icons matched to their amounts.
                int index = _fly.FindIndex(g => g == go);
                if (index != -1)
                {
                    theGame.TheGame.GetComponent<Gui.GuiScene>().AddToGuiComponent("diamond_bar", _counts[index]);
                    _fly.Remove(go);
                    _counts.RemoveAt(index);
                }
                SoundExtention.PlaySound(ScreenManager.CurManager.gameObject, string.Empty, "resource_fly");
            });

        _fly.Add(created);
        // Spawning ends once every pending chunk has an icon in flight.
        if (_fly.Count >= _counts.Count)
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
            // The interval is reset to zero rather than reduced, so time left over from the frame
            // is dropped.
            _timeInterval = 0;
            Add();
        }
    }
}
