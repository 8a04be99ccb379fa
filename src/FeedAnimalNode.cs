/*
 * Shows a feed button next to an animal, with the food icon and the owned amount over the one unit
 * needed. The node follows the animal on screen each physics step. The listener is added on
 * enable, and all listeners are removed on disable.
 */
using UnityEngine;
using UnityEngine.UI;

public class FeedAnimalNode : ExtMonoBeh {
    private RectTransform _self;
    Animal View;
    Image _icon;
    ButtonAnims _feed;
    Text _resourceCount;

    void OnEnable()
    {
        _icon = GetChild<Image>("icon");
        _resourceCount = GetChild<Text>("txt_count");

        _feed = GetChild<ButtonAnims>("btn_feed_animal");
        _feed.onClick.AddListener(OnFeedAnimal);
    }
    void OnDisable()
    {
        _feed = GetChild<ButtonAnims>("btn_feed_animal");
        _feed.onClick.RemoveAllListeners();
    }
    /// <summary>
    /// If the animal cannot be fed, NotEnoughWnd is offered one unit of food with DoFeed and DoHide
    /// as callbacks. When ShowForPrice returns false, feeding is tried again at once. A successful
    /// feed hides the node.
    /// </summary>
    void OnFeedAnimal()
    {   
        bool isFeed = View.Feed();
        if(!isFeed)
        {
            DbRes new_res= new DbRes();
            new_res.Cfg = View.GetAnimalFood();
            new_res.Id = View.GetAnimalFood().Id;

            if(!NotEnoughWnd.ShowForPrice(DbRes.Create(View.GetAnimalFood().Id, 1), DoFeed, DoHide))
            {
                DoFeed();
            }
        }
        else {
            Visible = false;
        }
    }

    void DoHide()
    {
        Visible = false;
    }

    void DoFeed()
    {
        View.Feed();
        Visible = false;
    }

    public void Setup(Animal _animal)
    {
        View = _animal;      
        _self = GetComponent<RectTransform>();
        Debug.Log("Food resource -> " + View.GetAnimalFood().Id);
        _icon.sprite = ResStorage.GetSprite(View.GetAnimalFood().Graphics.Icon);

        DbRes resource = DataStorage.User.GetRes(View.GetAnimalFood().Id);
        _resourceCount.text = string.Format("{0}/{1}", resource.Val, 1);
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
}
