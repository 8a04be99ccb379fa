/*
 * Shows the price to clear a garbage object, as owned amount over price, and keeps the label at
 * the object's top position. DeleteGarbage passes the removal to the garbage view.
 */
using UnityEngine;
using UnityEngine.UI;

internal class GarbageNode : ExtMonoBeh
{
    private Image _icon;
    private Text _price;
    private RectTransform _self;
    public Garbage View { get; private set; }

    private void Awake()
    {
        _self = GetComponent<RectTransform>();
        _icon = GetChild<Image>("icon");
        _price = GetChild<Text>("txt_price");
    }

    public void Setup(Garbage view)
    {
        View = view;
        var garbage = View.Model.Garbage;
        _icon.sprite = ResStorage.GetSprite(garbage.ClearingPrice.Cfg.Graphics.Icon);
        var pay = DataStorage.User.GetRes(garbage.ClearingPrice.Id).Val;
        // When the player can pay, the whole text is white. Otherwise only "/price" is white, and
        // the owned amount keeps the label's own color.
        if(pay >= View.View.Avatar.Model.Garbage.ClearingPrice.Val)
        {
            _price.text = string.Format("<color=white>{0}/{1}</color>", pay, garbage.ClearingPrice.Val);
        }
        else
        {
            _price.text = string.Format("{0}<color=white>/{1}</color>", pay, garbage.ClearingPrice.Val);
        }
        FixedUpdate();
    }

	void FixedUpdate()
	{
		Helper.MoveGuiToWorld(_self, View.TopPosition);
	}

    public void DeleteGarbage()
    {
        View.DeleteAction();
    }
}
