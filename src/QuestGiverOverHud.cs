/*
 * Overhead HUD for a quest giver, placed under the giver object that it uses as its root. Setup
 * ticks the chain steps before the current quest, hides toggles beyond the chain length and shows
 * the chain name. Each frame it picks what to show. Near the viewport edges it shows a compact
 * info icon; elsewhere it shows the progress bar and click area. Clicks on the icon or click area
 * go to the parent's QuestGiver, filtered by the screen manager's list of allowed touch ids.
 */
using UnityEngine;
using UnityEngine.UI;
using utils;


	public class QuestGiverOverHud: ExtMonoBeh
	{
	    private Text _name;
	    private Toggle[] _steps;
	    private Image _progress;
	    private Image _info;
	    private Image _clickFon;
	    private Transform _root;
	    private DbQuest _quest;

	    private void Awake()
	    {
	        GetChild("txt_name", out _name);
	        _steps = GetComponentsInChildren<Toggle>();
	        GetChild<Image>("info", out _info);
	        GetChild<Image>("progress", out _progress);
	        GetChild<Image>("ClickFon", out _clickFon);
	        // Click handlers are hooked only where the drag-and-drop button component exists.
	        // ClickFon itself is optional.
	        if (_info.gameObject.GetComponent<BtnComponentForDragAndDrop>() != null)
            {
                _info.gameObject.GetComponent<BtnComponentForDragAndDrop>().OnClickAction = OnClick;
            }

            if (_clickFon != null)
            {
                if (_clickFon.gameObject.GetComponent<BtnComponentForDragAndDrop>() != null)
                {
                    _clickFon.gameObject.GetComponent<BtnComponentForDragAndDrop>().OnClickAction = OnClick;
                }
            }
	        _root = transform.parent;
	    }

	    public void OnClick()    
        {
            // When ValidTouch is set, only a giver whose id is listed reacts, and the touch is
            // reported to FarmContext. With no list, every click passes.
            if (ScreenManager.ValidTouch != null)
                if (ScreenManager.ValidTouch.IndexOf(_quest.Giver.Id) == -1)
                {
                    return;
                }
                else
                {
                    FarmContext.OnValidTouchTouched(_quest.Giver.Id);
                }
            _root.gameObject.GetComponent<QuestGiver>().OnClickForQuest();
        }

	    public void Setup(DbQuest quest)
	    {
	        _quest = quest;
	        if (_steps == null) // жесткий хак как актив вызовется после инстанцирования в этом же кадре
	            Awake();
	        // cur is the quest's position in its chain. With cur = 2, toggles 0 and 1 are on and
	        // the rest are off.
	        var  cur = _quest.Chain.Quests.IndexOf(_quest);
	        for (int i = 0; i < _steps.Length; i++)
	        {
	            _steps[i].isOn = i < cur;
	            _steps[i].gameObject.SetActive( (i < _quest.Chain.Quests.Count) );
	        }

	        _name.text = Lang.Get(_quest.Chain.Localized.Name);

	        // Calling Update here applies the visibility rules immediately instead of on the next
	        // frame.
	        Update();
	    }

	    void Update()
	    {
	        if ((_root != null) && Camera.main != null)
	        {
	            Vector3 posCamera = Camera.main.WorldToViewportPoint(transform.position);
	            // Viewport coordinates run from 0 to 1. x outside 0.22–0.78 or y outside 0.1–0.8
	            // counts as near the edge; for example, x = 0.9 shows the info icon and hides the
	            // progress bar.
	            _info.gameObject.SetActive(_root.gameObject.activeSelf && (posCamera.x < 0.22f || posCamera.x > 0.78f ||
	                                                                       posCamera.y < 0.1f || posCamera.y > 0.8f));
	            _progress.gameObject.SetActive(_root.gameObject.activeSelf && !_info.gameObject.activeSelf);
                if (_clickFon != null)
                {
                    _clickFon.gameObject.SetActive(_root.gameObject.activeSelf && !_info.gameObject.activeSelf);
                }
	        }
	    }
	}
