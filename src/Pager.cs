/*
 * Shows page-indicator dots for a ScrollRect. Each frame, Update measures the page size once,
 * works out the page count from the content size, rebuilds the dots when that count changes, and
 * highlights the dot for the current scroll position. The current dot is drawn at full size and
 * the others at 0.6, and OnChangeCurrent fires when the current page changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.UI;

internal class Pager : ExtMonoBeh
{
	private float _pageSize = -1;
	private GameObject _sample;
    public ScrollRect Scroller;
    private readonly List<Image> _spots = new List<Image>();

	private int _highlight = -1;
	public Action OnChangeCurrent;

	private void Awake()
    {
	    if (_sample != null)
		    return;

	    // The child named "spot" is the hidden template that new dots are cloned from.
	    _sample = GetChild<Image>("spot").gameObject;
	    _sample.SetActive(false);
    }

    private void Setup(int count)
    {
        _sample.SetActive(true);
	    // Loops up to the larger of the existing and the needed count. It clones only the missing
	    // dots and hides extra dots instead of destroying them.
	    for (int i = Math.Max(_spots.Count, count), j = 0; j < i; j++)
	    {
		    if (j >= _spots.Count)
		    {
			    var go = Helper.Clone<Image>(_sample, null);
			    _spots.Add(go);
            }
		    _spots[j].gameObject.SetActive(j<count);
	    }
        _sample.SetActive(false);
    }

    public void Highlight(int idx)
    {
	    if (_highlight == idx)
		    return;
	    // The index is clamped into the range of dots, and with no dots it ends up at 0.
	    if (idx > _spots.Count-1)
		    idx = _spots.Count - 1;
	    if (idx < 0)
		    idx = 0;
	    _highlight = idx;
	    for (var i = 0; i < _spots.Count; i++)
	    {
		    _spots[i].transform.localScale = Vector3.one * (i == idx ? 1 : 0.6f);
	    }

	    if (OnChangeCurrent != null)
		    OnChangeCurrent();
    }

	public int Current { get { return _highlight; } }


	void Update()
    {
		if (Scroller != null)
		{
			if (Scroller.horizontal)
			{
				// The page size is measured only once, so a later viewport resize is not picked
				// up.
				if (_pageSize < 0)
				{
					var rect = Scroller.GetComponent<RectTransform>().rect;
					_pageSize = rect.width;
				}

				// Any fraction above 0.1 of a page counts as a page. With a page of 400, content
				// of 1000 gives 3.4, which becomes 3, and content of 840 gives 3.0, which is also
				// 3.
				var count = (int)(0.9f+Scroller.content.sizeDelta.x / _pageSize);
				if (count != _spots.Count)
					Setup(count);
				var step = _pageSize / Scroller.content.sizeDelta.x;
				// With a page of 400 and content of 1000, the step is 0.4, so a position of 0.5
				// gives 1.25, which is page 1.
				Highlight((int)(Scroller.normalizedPosition.x / step));
			}
			else
			{
				if (_pageSize < 0)
				{
					var rect = Scroller.GetComponent<RectTransform>().rect;
					_pageSize = rect.height;
				}

				var count = (int) (0.9f + Scroller.content.sizeDelta.y / _pageSize);
				if (count != _spots.Count)
					Setup(count);
				var step = _pageSize / Scroller.content.sizeDelta.y;
				// Vertical normalized position is 1 at the top, so it is inverted to count pages
				// from the top.
				Highlight((int)((1f - Scroller.normalizedPosition.y) / step));
			}
		}
	}

	
}
