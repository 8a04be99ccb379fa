/*
 * Storage popup showing used versus maximum capacity as text and a fill bar. Used space is the sum
 * of stock times per-unit storage weight. It is recomputed on hide or Refresh, and AddInStorage
 * and Add raise it directly. ShowWindow keeps the popup up for three seconds; Update counts down
 * and then hides it, clearing the icon and recomputing usage. Awake registers the popup with the
 * exchange view, the effect manager and the GUI scene.
 */
using System.Linq;
using Gui;
using UnityEngine;
using UnityEngine.UI;


	internal class StoragePopup : ExtMonoBeh, GuiComponent
	{
		private Image _capBar;
		private Text _capVal;
		private Image _icon;
		/// <summary>
		/// Starts negative, so the first Update hides the popup.
		/// </summary>
		private float _hideTimer = -1f;

		private int _inStorage;

		private void Awake()
		{
			ExchangeManagerView.Add("StoragePopup", gameObject);
			GetChild ("pb_capasity", out _capBar);
			GetChild("txt_val_capasity", out _capVal);
			_icon= GetChild<Image>("icon");
			_icon.gameObject.SetActive(false);
			// Registration and the first fill happen only when the game object has the effect
			// manager component.
			if (theGame.TheGame.GetComponent<theGame.ManagerGameElementsForEffect>() != null)
			{
				theGame.TheGame.GetComponent<theGame.ManagerGameElementsForEffect>().Add("storage", new theGame.GameElementInformation
				{
					ImagePtr = _icon
				});
				theGame.TheGame.GetComponent<Gui.GuiScene>().AddGuiComponent("storagePopup", this);
				UpdateData();
				UpdateInformationWindow();
			}
		}

		private void UpdateData()
		{
			// Only entries with a config, a positive storage weight and a positive amount count.
			// For example, 4 units of weight 2 plus 3 of weight 1 give 11.
			var storRes = DataStorage.User.Storage.Where(x => {
			                                                  	return x.Cfg != null && x.Cfg.Options.InStorage > 0 &&
			                                                  	       x.Val > 0;
			                                                  }).ToList();
			_inStorage = 0;
			for (int i = 0; i < storRes.Count; i ++)
			{
				_inStorage += storRes[i].Val*storRes[i].Cfg.Options.InStorage;
			}
		}

		public void AddInStorage()
		{
			_inStorage++;
			UpdateInformationWindow();
		}

		private void HideWindow()
		{
			Visible = false;
			_hideTimer = -1.0f;
			_icon.gameObject.SetActive(false);
			UpdateData();
			UpdateInformationWindow();
		}

		public void SetIcon(Sprite spr)
		{
			_icon.gameObject.SetActive(true);
			_icon.sprite = spr;
		}

		public void ShowWindow()
		{
			// Calling again while shown restarts the countdown at 3 seconds.
			_hideTimer = 3.0f;
			if (Visible)
			{
				return;
			}
			Visible = true;
		}

		private void UpdateInformationWindow()
		{
			var maxSize = DataStorage.User.StorageThing.Model.Storage.GetCapacity();
			_capVal.text = _inStorage + "/" + maxSize;
			// The float casts avoid integer division, so 11 of 50 gives 0.22.
			_capBar.fillAmount = (float) _inStorage/(float)maxSize;
		}

		void Update()
		{
			_hideTimer -= Time.deltaTime;
			if (_hideTimer < 0.0f)
			{
				HideWindow();
			}
		}

	    public void Add(int count)
	    {
	        _inStorage += count;
	        UpdateInformationWindow();
        }

	    public void Init(int count)
	    {

	    }

	    public void Refresh()
	    {
	        UpdateData();
	        UpdateInformationWindow();
	    }
	}
