/*
 * A single chest entry in a PvP list. Init looks up the chest's container data by id, tints its
 * three side images, and shows the chest's localized name and the rating it needs. Its two buttons
 * report clicks to callbacks set by the owner, passing the item itself. SetActivePvPButton and
 * SetAvailable together decide whether the run button, a lock mark or a done mark is shown.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using theGame;

public class PvpChestItem : MonoBehaviour
{
    public Image LeftSideImage;
    public Image RightSideImage;
    public Image TopSideImage;
    public Text NameChest;
    public Text NumberPvPRating;
    public GameObject LockImage;
    public GameObject DoneImage;

    public BtnComponent RunPvpButton;
    public BtnComponent RewardInfoButton;

    private jmContainer _container;
    
    public int PvPRating;

    public UnityEngine.Events.UnityAction<PvpChestItem> OnActionRunPvpButton;
    public UnityEngine.Events.UnityAction<PvpChestItem> OnActionRewardInChest;

    private void Awake()
    {
        // If no callback is set, the click does nothing.
        RunPvpButton.OnClickAction = ()=> 
        {
            if (OnActionRunPvpButton != null)
            {
                OnActionRunPvpButton.Invoke(this);
            }
        };
        
        RewardInfoButton.OnClickAction = ()=> 
        {
            if (OnActionRewardInChest != null)
            {
                OnActionRewardInChest.Invoke(this);
            }
        };
    }
	
	// Update is called once per frame
	void Update ()
    {
		
	}

    public void Init(string idChest, int numberPvPRating)
    {
        PvPRating = numberPvPRating;
        // FindLast picks the last container with this id when several match.
        _container = DataStorage.Containers.containers.FindLast(x => x.id == idChest);

        Color tryColorParse;

        // Stored colours lack the leading hash. A value that fails to parse leaves the image's
        // current colour.
        if (ColorUtility.TryParseHtmlString("#"+_container.colorLeft, out tryColorParse))
        {
            LeftSideImage.color = tryColorParse;
        }

        if (ColorUtility.TryParseHtmlString("#" + _container.colorRight, out tryColorParse))
        {
            RightSideImage.color = tryColorParse;
        }

        if (ColorUtility.TryParseHtmlString("#" + _container.colorTop, out tryColorParse))
        {
            TopSideImage.color = tryColorParse;
        }

        NameChest.text = utils.Lang.Get(_container.name);
        NameChest.color = Color.black;

        // A rating of 1500 shows as "1500+".
        NumberPvPRating.text = numberPvPRating.ToString() + "+";

    }

    public void SetAvailable(bool available)
    {
        // While the run button is visible, the lock and done marks are left as they are. Call
        // SetActivePvPButton(false) first for them to update.
        if (RunPvpButton.gameObject.activeSelf)
        {
            return;
        }

        if (available)
        {
            DoneImage.SetActive(true);
            LockImage.SetActive(false);
        }
        else
        {
            LockImage.SetActive(true);
            DoneImage.SetActive(false);
        }
    }

    public void SetActivePvPButton(bool activeButton = true)
    {
        RunPvpButton.gameObject.SetActive(activeButton);
    }

    public jmContainer GetContainer()
    {
        return _container;
    }
}
