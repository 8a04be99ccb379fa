/*
 * Shows a badge above a building listing the resources of its finished crafts. A SimpleTimer calls
 * OnUpdate every half second. The first call only finds the building through the parent
 * MapObjView; later calls collect the distinct finished models and resize the item pool to match.
 * Clicks pass the building view to FarmWnd.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

internal class CraftOverHead : ExtMonoBeh
{
    private CraftOverHeadItem _sample;
    private GameObject _panel;
    private readonly List<CraftOverHeadItem> _pool = new List<CraftOverHeadItem>();
    private DbMapObjAvatar _avatar;
    private List<DbResParam> _complete = new List<DbResParam>();

    private void Awake()
    {
        _sample = GetChild<CraftOverHeadItem>("item0");
        _panel = transform.GetChild(0).gameObject;
        _panel.SetActive(false);
        gameObject.AddComponent<SimpleTimer>().Setup(0.5f, OnUpdate);
        if (gameObject.GetComponent<BtnComponentForDragAndDrop>() == null)
        {
            gameObject.AddComponent<BtnComponentForDragAndDrop>();
        }
        gameObject.GetComponent<BtnComponentForDragAndDrop>().OnClickAction = OnClick;
    }

    /// <summary>
    /// When ScreenManager.ValidTouch is set, only buildings in that list react, and FarmContext is
    /// told about the touch.
    /// </summary>
    private void OnClick()
    {
        if(ScreenManager.ValidTouch != null)
        {
            if (ScreenManager.ValidTouch.IndexOf(_avatar.Id) == -1)
            {
                return;
            }
            FarmContext.OnValidTouchTouched(_avatar.Id);
        }
        ScreenManager.CurManager.GetScreen<FarmWnd>().OnClickThing(gameObject.GetComponentInParent<MapObjView>());
    }

    private void OnUpdate()
    {
        if (_avatar == null)
        {
            _avatar = gameObject.GetComponentInParent<MapObjView>().Avatar;
            return;
        }

        _complete.Clear();
        for (var i = 0; i < DataStorage.User.Crafts.Count; i++)
        {
            var craft = DataStorage.User.Crafts[i];
            // The Contains check lists each resource once, even when several crafts of it are
            // finished.
            if (craft.Avatar == _avatar.Id && craft.Timer <= Helper.TimeStamp && !_complete.Contains(craft.Model))
            {
                _complete.Add(craft.Model);
            }
        }

        _panel.SetActive(_complete.Count > 0);
        if (_complete.Count > 0)
        {
            Helper.ResizePool(_pool, _sample, _complete.Count);
            for (var i = 0; i < _complete.Count; i++)
            {
                _pool[i].Setup(_complete[i]);
            }
        }
    }
}
