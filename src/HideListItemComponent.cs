/*
 * Shows only the HideListItemInterface children whose y falls inside a window worked out from this
 * RectTransform's position and the mask height. It rechecks only after the position has moved by 1
 * or more.
 */
using System.Collections.Generic;
using UnityEngine;


public class HideListItemComponent : MonoBehaviour {

	List<Gui.HideListItemInterface> _items = new List<Gui.HideListItemInterface>();

	public RectTransform SizeMask;
	public int Offset = 75;
	float _savePosition = -100000;
	RectTransform _saveRectTransform;


	void Start () {
		_saveRectTransform = GetComponent<RectTransform>(); 	
	}
	
	// Update is called once per frame
	void Update () {
	
		UpdatePosition();
	}

	void UpdatePosition()
	{
		Vector3 curPos = _saveRectTransform.localPosition;
		curPos.y -= SizeMask.sizeDelta.y/2;
		if ( curPos.y> _savePosition-1 && curPos.y< _savePosition+1 )
			return;

		_savePosition = curPos.y ;
		// The window runs from Offset below to one full mask height above the adjusted position,
		// and each item's absolute y is tested against it.
		float minVisiblePos = curPos.y - Offset;
		float maxVisiblePos = curPos.y + SizeMask.sizeDelta.y;  

		foreach(var el in _items)
		{
			var curYPos = Mathf.Abs(el.GetPosition().y);
			if ( curYPos>minVisiblePos && curYPos< maxVisiblePos)
			{
				el.ShowItem(true);
			}else
			{
				el.ShowItem(false);

			}
		}

	}

	public void Init()
	{
		Gui.HideListItemInterface[] toHids = GetComponentsInChildren<Gui.HideListItemInterface>(); 
		_items = new List<Gui.HideListItemInterface>();

		foreach( var item in toHids)
		{
			_items.Add(item);
		}

		// Makes the next Update recheck every item.
		_savePosition = -1000000;
	}

}
