/*
 * Shows achievements in four tabs, sorted by how many reward stages have been claimed, and lets
 * the player claim the next stage. OnStart looks up the item sample and the per-tab pictures,
 * counters and gem icons. It also registers each tab button image with
 * ManagerGameElementsForEffect under "btn_<i>", the same names SetupFlyReward uses as fly targets.
 * OnShow empties the pool, selects tab 0, refreshes the counters and switches music, and OnHide
 * switches it back. A claim flows from an item's OnReward event to OnAchievReward, which grants
 * the resources, saves, starts the fly effect and rebuilds the current tab; the counters refresh
 * when the flight ends.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using theGame;
using System.Linq;
using SFX;

class AchievsWnd : GuiScreen
{

    /// <summary>
    /// Reused item views for the current tab's list; OnCreateItem is passed to Helper.ResizePool as
    /// the creation callback so each item's OnReward reaches OnAchievReward.
    /// </summary>
    private readonly List<AchievItem> _pool = new List<AchievItem>();

    public AudioClip music;
    private AchievItem _sample;
    /// <summary>
    /// These per-tab arrays are all sized 4 and indexed by tab; the loops bound themselves by
    /// _tabPics.Length, so the sizes must stay equal.
    /// </summary>
    private readonly Image[] _tabPics = new Image[4];
    private readonly Text[] _tabCounter = new Text[4];
    private readonly Text[] _picCounter = new Text[4];
    private readonly Image[] _tabJem = new Image[4];
    private readonly Image[] _picJem = new Image[4];
    /// <summary>
    /// Selected tab index, reused after a claim so the same tab is rebuilt.
    /// </summary>
    private int _curTab;

    public override void OnHide()
    {
        SoundManager.PlayBackgroundMusic(0, true);
        base.OnHide();
    }

    protected override void OnStart()
    {
        base.OnStart();
        _sample = this.GetChild<AchievItem>("item");
        for (int i = 0; i < _tabPics.Length; ++i)
        {
            _tabPics[i] = this.GetChild<Image>("tab_pic" + i);
            this._tabJem[i] = this.GetChild<Image>("ico_btn_jem" + i);
            this._picJem[i] = this.GetChild<Image>("ico_pic_jem" + i);

            TheGame.GetComponent<ManagerGameElementsForEffect>().Add("btn_" + i.ToString(), new GameElementInformation { ImagePtr = this.GetChild<Image>("btn_pic" + i), });
            this._tabCounter[i] = this.GetChild<Text>("txt_btn_achiv_col" + i);
            this._picCounter[i] = this.GetChild<Text>("txt_pic_achiv_col" + i);
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        // Asks for a pool of zero items first; SelectTab then sizes it to tab 0's list.
        Helper.ResizePool(this._pool, this._sample, 0, this.OnCreateItem);
        this.SelectTab(0);
        this.UpdateAchievCounters();
        Singleton<SoundManager>.instance.PlayMusic(2, true);
    }

    private void Update()
    {
    }

    private void OnCreateItem(AchievItem item)
    {
        item.OnReward += this.OnAchievReward;
    }

    /// <summary>
    /// Walks Rewarded in stage order and claims only the first false stage, so one click claims one
    /// stage. Example: Rewarded {true,false,false} claims stage 1, grants States[1] rewards, and
    /// targets "btn_2", since the achievement now matches tab 2's filter.
    /// </summary>
    private void OnAchievReward(AchievItem item)
    {
        for (int i = 0; i < item.Achiev.Rewarded.Length; ++i)
        {
            if (item.Achiev.Rewarded[i] == false)
            {
                item.Achiev.Rewarded[i] = true;
                // Called after the flag changes and before SelectTab, whose ordering sorts by
                // NormalizedProgress.
                item.Achiev.UpdateNormProgress();
                for(int rc = 0; rc < item.Achiev.Model.States[i].Reward.Res.Count; rc++)
                {
                    DbRes dbRes = item.Achiev.Model.States[i].Reward.Res[rc];
                    DataStorage.User.GainReward(dbRes.Id, dbRes.Val);
                }
                // Saved once, after every resource of the stage has been granted.
                DataStorage.User.SaveGame();
                item.UpdateInformation();
                // Stage i claimed means the achievement now belongs to tab i+1, so the icon flies
                // to that tab's button.
                SetupFlyReward(item, i + 1);

                item.Setup(item.Achiev);
                // Rebuilding the current tab drops the claimed achievement from it, because its
                // filter no longer matches.
                this.SelectTab(this._curTab);
                break;
            }
        }
    }

    /// <summary>
    /// Starts two flights: the crystal image flies to the "crystal" element and, on arrival,
    /// refreshes GuiScene and plays a sound; the icon flies to the tab button and, on arrival,
    /// updates the tab counters.
    /// </summary>
    private bool SetupFlyReward(AchievItem achievItem, int number)
    {
        string icon = achievItem.Achiev.Model.Graphics.Icon;
        string icon_effect = icon + "_crystal";

        Debug.Log("fly icon := " + icon + " crystal := " + icon_effect);
        SoundExtention.PlaySound(ScreenManager.CurManager.gameObject, string.Empty, "diamond_shine");
        EffectScene.Instance.CreateImage(icon_effect, "crystal", delegate (GameObject GameObject) { TheGame.GetComponent<Gui.GuiScene>().Refresh(); SoundExtention.PlaySound(ScreenManager.CurManager.gameObject, string.Empty, "resource_fly"); });
        EffectScene.Instance.CreateImage(icon, "btn_" + number, delegate (GameObject GameObject) { this.UpdateAchievCounters(); Debug.Log("End Fly Reward!"); });

        return true;
    }

    /// <summary>
    /// Filters the user's achievements by claimed stages, sorts them by descending
    /// NormalizedProgress through the negated key, then sizes the pool and sets up one item per
    /// achievement. Any index other than 1, 2 or 3 takes the tab 0 filter.
    /// </summary>
    private void SelectTab(int tab)
    {
        this._curTab = tab;

        for (int i = 0; i < this._tabPics.Length; ++i)
        {
            this._tabPics[i].gameObject.SetActive(this._curTab == i);
        }

        List<UserAchiev> achievs;
        if (this._curTab == 3)
        {
            // Tab 3 holds achievements with stage 2 claimed; the filters index Rewarded up to 2,
            // so each achievement needs at least three stages.
            achievs = DataStorage.User.Achievs.Where(x => x.Rewarded[2] == true).OrderBy(x => -x.NormalizedProgress).ToList();
        }
        else if (this._curTab == 2)
        {
            // Tab 2 holds achievements with stage 1 claimed and stage 2 not.
            achievs = DataStorage.User.Achievs.Where(x => x.Rewarded[2] == false && x.Rewarded[1] == true).OrderBy(x => -x.NormalizedProgress).ToList();
        }
        else if (this._curTab == 1)
        {
            achievs = DataStorage.User.Achievs.Where(x => x.Rewarded[1] == false && x.Rewarded[0] == true).OrderBy(x => -x.NormalizedProgress).ToList();
        }
        else
        {
            // Tab 0 holds achievements with no stage claimed yet.
            achievs = DataStorage.User.Achievs.Where(x => x.Rewarded[0] == false).OrderBy(x => -x.NormalizedProgress).ToList();
        }

        Helper.ResizePool(_pool, _sample, achievs.Count, OnCreateItem);
        for (int index = 0; index < achievs.Count; ++index)
        {
            _pool[index].Setup(achievs[index]);
        }
    }

    /// <summary>
    /// Applies the same four filters as SelectTab, without sorting, and the two must stay in step.
    /// Both the button and the picture counter show the count, and each gem icon is enabled when
    /// the tab holds at least one achievement whose IsComplete is true.
    /// </summary>
    private void UpdateAchievCounters()
    {
        for (int i = 0; i < this._tabPics.Length; ++i)
        {
            List<UserAchiev> info;

            if (i == 3)
            {
                info = DataStorage.User.Achievs.Where(x => x.Rewarded[2] == true).ToList();
            }
            else if (i == 2)
            {
                info = DataStorage.User.Achievs.Where(x => x.Rewarded[2] == false && x.Rewarded[1] == true).ToList();
            }
            else if (i == 1)
            {
                info = DataStorage.User.Achievs.Where(x => x.Rewarded[1] == false && x.Rewarded[0] == true).ToList();
            }
            else
            {
                info = DataStorage.User.Achievs.Where(x => x.Rewarded[0] == false).ToList();
            }
            _tabCounter[i].text = info.Count.ToString();
            _picCounter[i].text = info.Count.ToString();
            this._tabJem[i].enabled = info.FirstOrDefault(x => x.IsComplete()) != null;
            this._picJem[i].enabled = info.FirstOrDefault(x => x.IsComplete()) != null;
        }
    }

    protected override void OnBtnClick(string btn, ClickAction action)
    {
        // Tab buttons carry their index in the name, which Helper.Parse extracts with -1 as the
        // fallback.
        if (btn.StartsWith("btn_tab"))
        {
            this.SelectTab(Helper.Parse(btn, -1));
            SoundExtention.PlaySound(this.gameObject, string.Empty, "popup_select");
        }
        else
        {
            base.OnBtnClick(btn, action);
        }
    }
}
