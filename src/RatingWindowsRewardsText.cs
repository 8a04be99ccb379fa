/*
 * Fills in the season and rank reward texts and uses up one pending season-window view, saving the
 * user only when that counter changes.
 */
using UnityEngine;
using UnityEngine.UI;
using theGame;

public class RatingWindowsRewardsText : MonoBehaviour
{
    public Text RewardText;
    public Text FrameText;

	// Use this for initialization
	void Start ()
    {
		
	}
	
	// Update is called once per frame
	void Update ()
    {
		
	}

    public void Init(int position)
    {
        // The season comes from the RatingManager component on TheGame.
        FrameText.text = utils.Lang.Get("i_prize_info8", TheGame.GetComponent<RatingManager>().CurrentSeason);
        RewardText.text = utils.Lang.Get("i_prize_info5", position);

        // The counter never goes below zero.
        if (DataStorage.User.UserReputationRating.CurrentViewSeasonsWindow > 0)
        {
            DataStorage.User.UserReputationRating.CurrentViewSeasonsWindow--;
            DataStorage.User.SaveGame(false);
        }
    }
}
