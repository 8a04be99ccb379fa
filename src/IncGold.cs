/*
 * Animates a gold reward the same way as the other Inc components. The amount is split into chunks
 * with GetCounts, and one icon is spawned at once and then one every 0.2 seconds from Update. Each
 * landed icon adds its chunk to "gold_bar". Unlike the diamond version, spawning plays no sound,
 * and only landings do.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
 
public class IncGold : IncComponent
{
    private Vector3 _position;
    private Vector2 _size;
    private Sprite _spriteIcon;
    private float _timeInterval;
    private List<int> _counts = new List<int>();
    private float _timeIntervalMax = 0.2f;
    private bool _isWork = true;
    private List<GameObject> _fly = new List<GameObject>();

    public IncGold(int count)
    {
        Add(count);
    }

    public IncGold(Vector3 pos, Vector2 size, int count)
    {
        _position = pos;
        _size = size;
        Add(count);
    }

    public void Add(int count)
    {
        _counts.Clear();
        _counts.AddRange(GetCounts(count));
        string spriteName = DataStorage.Resources["gold"].Graphics.Icon;
        _spriteIcon = ResStorage.GetSprite(spriteName);
        _isWork = true;
        Add();
    }

    public void Add()
    {
        GameObject created = EffectScene.Instance.CreateImage(_spriteIcon, _position, _size, "gold",
            delegate(GameObject go)
            {
                int index = _fly.FindIndex(g => g == go);
                if (index != -1)
                {
                    // The chunk is found by the landed icon's position in _fly. Both lists lose
                    // that entry together, so later icons still match their chunks.
                    theGame.TheGame.GetComponent<Gui.GuiScene>().AddToGuiComponent("gold_bar", _counts[index]);
                    _fly.Remove(go);
                    _counts.RemoveAt(index);
                }
                SoundExtention.PlaySound(ScreenManager.CurManager.gameObject, string.Empty, "resource_fly");
            });

        _fly.Add(created);
        // Spawning stops when the icons in flight cover all pending chunks. Landings shrink both
        // lists equally, so the comparison stays on what remains.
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
            _timeInterval = 0;
            Add();
        }
    }
}
