/*
 * Flies a stored item's icon toward "storagePopup". The constructor takes a DbRes: its Val is
 * split into chunks with GetCounts, and its Id picks the sprite. Each spawn shows the storage
 * popup, and each landing adds its chunk to the popup and sets the popup's icon. Spawning follows
 * the same 0.2 second Update timer as the other Inc components.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
 
public class IncThing : IncComponent
{
    private Vector3 _position;
    private Vector2 _size;
    private DbRes _dbRes;
    private Sprite _spriteIcon;
    private float _timeInterval;
    private List<int> _counts = new List<int>();
    private float _timeIntervalMax = 0.2f;
    private bool _isWork = true;
    private List<GameObject> _fly = new List<GameObject>();

    public IncThing(Vector3 pos, Vector2 size, DbRes dbRes)
    {
        _position = pos;
        _size = size;
        _dbRes = dbRes;
        Add(_dbRes.Val);
    }

    public void Add(int count)
    {
        _counts.Clear();
        _counts.AddRange(GetCounts(count));
        string spriteName = DataStorage.Resources[_dbRes.Id].Graphics.Icon;
        _spriteIcon = ResStorage.GetSprite(spriteName);
        _isWork = true;
        Add();
    }
    
    public void Add()
    {
        // The popup is shown on every spawn, not just the first, so it reappears if it was closed
        // while icons were still being sent.
        theGame.TheGame.GetComponent<Gui.GuiScene>().ShowWindow("storagePopup");
        GameObject created = EffectScene.Instance.CreateImage(_spriteIcon, _position, _size, "storage",
            delegate(GameObject go)
            {
                int index = _fly.FindIndex(g => g == go);
                if (index != -1)
                {
                    theGame.TheGame.GetComponent<Gui.GuiScene>().
                        AddToGuiComponent("storagePopup", _counts[index]);
                    // If the component is not a StoragePopup, the cast yields null and setting the
                    // icon is skipped.
                    StoragePopup storage = theGame.TheGame.GetComponent<Gui.GuiScene>().GetGuiComponent("storagePopup") as StoragePopup;
                    if (storage != null) storage.SetIcon(_spriteIcon);
                    _fly.Remove(go);
                    _counts.RemoveAt(index);
                }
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
            _timeInterval = 0;
            Add();
        }
    }
}
