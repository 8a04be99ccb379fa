/*
 * Shows the reward of a combat chest. ShowChestReward stores the chest data in static fields and
 * switches to this screen, whose OnShow picks one reward set by weight and runs a small state
 * machine. Init builds hidden reward items, OpenChest flies a copy of each item from the chest to
 * its slot every half second, and once every slot is revealed the complete button appears.
 * Pressing it grants the rewards, runs the caller's callback, saves and moves back.
 */
using System.Collections.Generic;
using Combat;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using theGame;

public class CombatChestRewardWnd : GuiScreen
{
    static jmContainer _containerData;
    static UserCombatChest _combatChest;
    static UnityEngine.Events.UnityAction OnActionRewards;

    enum enumChestReward
    {
        None,
        Init,
        OpenChest,
        GainedReward
    }

    public ResItem SampleItem;
    public BtnComponent ButtonCompleted;

    public GameObject RootReward;
    public GameObject ShadowReward;
    public GameObject StartPositionChest;

    readonly List<ResItem> _pool = new List<ResItem>();

    enumChestReward _enumChestReward;

    int _index;
    float _deltaTime;

    readonly List<DbRes> _reses = new List<DbRes>();

    /// <summary>
    /// Must be called before the screen shows, since OnShow reads these static fields.
    /// </summary>
    static public void ShowChestReward(jmContainer container, UserCombatChest combatChest, UnityEngine.Events.UnityAction onAction)
    {
        _containerData = container;
        _combatChest = combatChest;
        OnActionRewards = onAction;

        ScreenManager.CurManager.SwitchScreen("chest_reward");
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    public override void OnShow()
    {
        base.OnShow();

        // The handler is set again on each show because GainedReward clears it.
        ButtonCompleted.OnClickAction = GainedReward;

        GenerateRewardForChest();

        _enumChestReward = enumChestReward.Init;
        // NextState moves Init straight on to OpenChest and builds the hidden items.
        NextState();
    }

    void Update()
    {
        if(_enumChestReward == enumChestReward.Init)
        {
            NextState();
        }
        else if(_enumChestReward == enumChestReward.OpenChest)
        {
            UpdateOpenChest();
        }
    }

    void GenerateRewardForChest()
    {
        // Rewards are sorted by weight, heaviest first, before one is picked.
        _containerData.reward.Sort(delegate (jmContainerReward t1, jmContainerReward t2)
        {
            return t2.weight.CompareTo(t1.weight);
        });

        float summWeight = 0f;
        int indexReward = -1;

        foreach (var reward in _containerData.reward)
        {
            summWeight += reward.weight;
        }

        // A random point in the total weight picks the first reward whose running sum passes it;
        // for example, weights 5, 3, 2 total 10, and a roll of 6.5 passes the sums 5 and 8 and
        // picks the second reward.
        float rand = Helper.SyncRand(0f, summWeight);
        summWeight = 0f;

        for (int i = 0; i < _containerData.reward.Count; ++i)
        {
            summWeight += _containerData.reward[i].weight;
            if (rand < summWeight)
            {
                indexReward = i;
                break;
            }
        }

        var realRewards = _containerData.reward[indexReward].GetRewards();

        _reses.Clear();

        foreach (var realReward in realRewards)
        {
            _reses.Add(realReward.GetDbRes());
        }

    }

    private void GetItemForRewardAndLaunchOpenChest()
    {
        // The pool gets one item per reward, each set up with its images hidden until its flying
        // copy arrives.
        Helper.ResizePool(_pool, SampleItem, _reses.Count);

        for (int i = 0; i < _reses.Count; ++i)
        {
            DbRes res = _reses[i];

            _pool[i].Setup(res.Id, res.Val);
            _pool[i].HideAllImage(true);
        }

        _index = 0;
        // Starting above the 0.5 second delay lets the first item fly on the next update.
        _deltaTime = 10f;
    }

    void UpdateOpenChest()
    {
        if (_pool.Count <= _index) return;

        _deltaTime += Time.deltaTime;

        if (_deltaTime > 0.5f)
        {
            // A clone flies from the chest position to the pool item's position and reports back
            // with its index.
            GameObject go = Helper.Clone(_pool[_index].gameObject);
            go.transform.parent = RootReward.transform;
            go.GetComponent<ResItem>().HideAllImage(false);

            go.SetActive(false);
            go.SetActive(true);

            FlyRewardItem fly = go.AddComponent<FlyRewardItem>();
            fly.OnAction = OnActionActiveItem;
            fly.Setup(StartPositionChest.GetComponent<RectTransform>(), _pool[_index].GetComponent<RectTransform>(), _index);

            _deltaTime = 0;
            _index++;
        }
    }

    void OnActionActiveItem(int index, GameObject go)
    {
        if (!ShadowReward.activeSelf)
        {
            ShadowReward.SetActive(true);
        }

        // The arriving copy reveals its slot and is destroyed; once no slot is still hidden, the
        // state moves on and the button appears.
        _pool[index].HideAllImage(false);
        GameObject.DestroyImmediate(go);

        bool isCompleted = true;
        foreach (var item in _pool)
        {
            if (item.IsHideAllImage)
            {
                isCompleted = false;
            }
        }

        if (isCompleted)
        {
            NextState();
        }
    }

    private void GainedReward()
    {
        // Clearing the handler stops a second press from granting the rewards again.
        ButtonCompleted.OnClickAction = null;

        for (int i = 0; i < _reses.Count; ++i)
        {
            DbRes res = _reses[i];

            DataStorage.User.GainReward(res.Id, res.Val);

            // Each reward's gain effect starts from its icon's position and size.
            Vector3 pos = _pool[i]._icon.rectTransform.position;
            Vector2 size = _pool[i]._icon.rectTransform.sizeDelta;

            Debug.Log("Resources := " + res.Id);

            TheGame.GetComponent<Gui.GuiScene>().Gained(pos, size, res);
        }

        if(OnActionRewards != null)
        {
            OnActionRewards();
        }

        DataStorage.User.SaveGame(false);
        // NextState from GainedReward moves back to the previous screen.
        NextState();
    }

    private void NextState()
    {
        if(_enumChestReward == enumChestReward.None)
        {
        }
        else if (_enumChestReward == enumChestReward.Init)
        {
            RootReward.SetActive(true);
            GetItemForRewardAndLaunchOpenChest();

            _enumChestReward = enumChestReward.OpenChest;
        }
        else if(_enumChestReward == enumChestReward.OpenChest)
        {
            ButtonCompleted.gameObject.SetActive(true);
            _enumChestReward = enumChestReward.GainedReward;
        }
        else if(_enumChestReward == enumChestReward.GainedReward)
        {
            ScreenManager.CurManager.MoveScreenBack();
        }
    }
}
