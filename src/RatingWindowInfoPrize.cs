/*
 * Popup describing a rating prize. Refresh opens it at the top of its scroll area, fills in the
 * name, description, icon and rank range text, and lays out the content. Either exit button closes
 * it by deactivating the object.
 */
using UnityEngine;
using UnityEngine.UI;

public class RatingWindowInfoPrize : MonoBehaviour
{
    public ScrollRect ScrollRectContent;
    public RectTransform ConstentSize;
    public Text NamePrizeText;
    public Text DescriptionPrizeText;
    public Text RewardDescritioPrize;
    public Image IconRewardImage;
    public BtnComponent ExitButton;
    public BtnComponent ExitBackgroundButton;

    private void Awake()
    {
        ExitButton.OnClickAction = () => 
        {
            ShowWindow(false);
        };

        ExitBackgroundButton.OnClickAction = () =>
        {
            ShowWindow(false);
        };
    }
	
	// Update is called once per frame
	void Update ()
    {
		
	}

    private void ShowWindow(bool show)
    {
        gameObject.SetActive(show);
    }

    public void Refresh(string nameReward,string description, string iconReward = "",int minPosition = 0,int maxPosition = 0)
    {
        ShowWindow(true);

        // 1 is the top of a vertical ScrollRect.
        ScrollRectContent.verticalNormalizedPosition = 1.0f;
        NamePrizeText.text = utils.Lang.Get(nameReward);
        DescriptionPrizeText.text = utils.Lang.Get(description);
        IconRewardImage.sprite = ResStorage.GetSprite(iconReward);
        IconRewardImage.SetNativeSize();

        RefreshPositionElementAndSizeContentSize();

        // Equal positions show one number, e.g. "3"; otherwise a range such as "1-3".
        string min_max = minPosition == maxPosition ? string.Empty + minPosition : string.Empty+minPosition + "-" + maxPosition;

        RewardDescritioPrize.text = utils.Lang.Get("i_prize_info6", nameReward, min_max);
    }
    
    public void RefreshPositionElementAndSizeContentSize()
    {
        float pixelsCount = 0;

        // The name sits at the top and the description 90 units below it. The content height is 90
        // plus the description's height, e.g. 290 for a 200-high description, so the scroll range
        // matches the text.
        NamePrizeText.gameObject.transform.localPosition = new Vector3(0, 0, 0);
        pixelsCount += 90;

        DescriptionPrizeText.gameObject.transform.localPosition = new Vector3(0, -(pixelsCount), 0);
        pixelsCount += DescriptionPrizeText.gameObject.GetComponent<RectTransform>().sizeDelta.y;

        ConstentSize.sizeDelta = new Vector2(ConstentSize.sizeDelta.x, pixelsCount);
    }
}
