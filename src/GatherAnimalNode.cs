/*
 * Shows a gather button next to an animal, with the icon and name of what it produces. Pressing
 * the button takes the produce; on success the icon flies to the storage popup and the node hides.
 * The node follows the animal on screen each physics step. The listener is added on enable and
 * removed on disable.
 */
using UnityEngine;
using UnityEngine.UI;

public class GatherAnimalNode : ExtMonoBeh
{
    private RectTransform _self;
    Animal View;
    Image _icon;
    Text _resourceCount;
    ButtonAnims _feed;

    void OnEnable()
    {
        _icon = GetChild<Image>("icon");
        _resourceCount = GetChild<Text>("txt_count");

        _feed = GetChild<ButtonAnims>("btn_gather_animal");
        _feed.onClick.AddListener(OnGatherAnimal);
    }

    void OnGatherAnimal()
    {
        bool isTaken = View.TakeProducedResource();
        if(isTaken)
        { 
            DisplayStorageEffect();
        }
    }

    void OnDisable()
    {
        _feed = GetChild<ButtonAnims>("btn_gather_animal");
        _feed.onClick.RemoveAllListeners();
    }

    public void Setup(Animal _animal)
    {
        View = _animal;      
        _self = GetComponent<RectTransform>();
        _icon.sprite = ResStorage.GetSprite(View.AnimalCraftResource.Graphics.Icon);

        _resourceCount.text = string.Format("{0}", utils.Lang.Get(View.AnimalCraftResource.Localized.Name));
    }

    void FixedUpdate()
	{
        if(View == null) { return; }
		var isinside = Helper.MoveGuiToWorld(_self, View.Position);
		if (isinside)
		{
			RectTransform bounds = GetChild<Image>("bounds").rectTransform;
			((FarmContext)ScreenManager.CurManager).AdjustRect(bounds);
		}
    }

    /// <summary>
    /// Uses the effect manager's TimeImage as the flying sprite, placed at this node with a size of
    /// 100 by 127. The effect key is built from a prefix and this object's name. When the image
    /// arrives, the storage popup, if it was found, shows the produce icon and adds the item. If
    /// the manager component is missing, the method returns early and the node stays visible.
    /// </summary>
    void DisplayStorageEffect()
    {
        var GameManager = theGame.TheGame.GetComponent<theGame.ManagerGameElementsForEffect>();
        if (GameManager == null)
            return;
        GameManager.TimeImage.sprite = ResStorage.GetSprite(View.AnimalCraftResource.Graphics.Icon);
        GameManager.TimeImage.transform.position = transform.position;
        GameManager.TimeImage.rectTransform.sizeDelta = new Vector2(100, 127);

        string image_name = View.AnimalCraftResource.Graphics.Icon;
        string image_key = "animalcraft_"+transform.gameObject.name;

        var store = ExchangeManagerView.Get("StoragePopup");
        var storage = store != null ? store.GetComponent<StoragePopup>() : null;
        if (storage != null)
        {
            storage.ShowWindow();
        }

        GameManager.Add(image_key, new theGame.GameElementInformation { ImagePtr = theGame.TheGame.GetComponent<theGame.ManagerGameElementsForEffect>().TimeImage });
        EffectScene.Instance.CreateImage(image_key, "storage",
            delegate (GameObject GameObject)
            {
                if (storage != null)
                {
                    storage.SetIcon(ResStorage.GetSprite(image_name));
                    storage.AddInStorage();
                }
            });

        Visible = false;
    }
}
