/*
 * Shows the level-up window. On each show it compares every map object's store limit at the
 * previous and new level, and lists the objects whose limit changed, followed by the level's
 * reward resources, in one pooled row of items. It also sets the level text, switches the music
 * and sends an analytics event. The next button closes the window, records a level achievement,
 * saves and refreshes the scene GUI. Any button press disables all buttons until the next show
 * turns them back on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CmdNet;
using SFX;
using theGame;
using UnityEngine;
using UnityEngine.UI;
using utils;

internal class NewLevelWnd : GuiScreen
{
	public int salutCount = 3;

	public float destroySalutAfter = 3f;

	public float salutDelay = 0f;

	public Transform salutPivot;

	public GameObject salutkitPrefab;

	private Text _levelVal;

	private ResItem _sample;

	private readonly List<ResItem> _pool = new List<ResItem>();

	protected override void OnStart()
	{
		base.OnStart();
		_levelVal = GetChild<Text>("txt_new_level");
		_sample = GetChild<ResItem>("item");
	}

	public override void OnShow()
	{
		base.OnShow();
		SetAllButtonsValid(valid: true);
		// User.Level already holds the new level here, so level is the previous one and curLimit
		// the new one. For example, with Level 5, level is 4, curLimit is 5, and the rewards come
		// from PlayerLevels[5].
		int level = DataStorage.User.Level - 1;
		int curLimit = level + 1;
		List<DbRes> rewards = DataStorage.Constants.PlayerLevels[curLimit].Reward.Res;
		int count = rewards.Count;
		// An object counts as unlocked when its store limit differs between the two levels, so an
		// object whose cap rose qualifies as well as one that was newly opened.
		List<DbMapObj> unlockedObjs = (from x in DataStorage.MapObjs.Values
			where x.Store != null && x.Store.GetLimit(curLimit) != x.Store.GetLimit(level)
			select x).ToList();
		count += unlockedObjs.Count;
		// The pool is sized to the unlocked objects plus the rewards; objects fill the first slots
		// and rewards follow, both advancing the shared index.
		Helper.ResizePool(_pool, _sample, count);
		int index = 0;
		for (int i = 0; i < unlockedObjs.Count; i++)
		{
			// Objects with no limit at the previous level are set up with 0; otherwise the
			// increase is shown, e.g. limits 2 then 5 give 3.
			if (unlockedObjs[i].Store.GetLimit(level) == 0)
			{
				_pool[index].Setup(unlockedObjs[i], 0);
			}
			else
			{
				_pool[index].Setup(unlockedObjs[i], unlockedObjs[i].Store.GetLimit(curLimit) - unlockedObjs[i].Store.GetLimit(level));
			}
			index++;
		}
		for (int j = 0; j < rewards.Count; j++)
		{
			_pool[index].Setup(rewards[j].Id, rewards[j].Val);
			index++;
		}
		_levelVal.text = curLimit.ToString();
		Singleton<SoundManager>.instance.PlayMusic(2, true);
		TimeSendAnalytic.Send(AnaliticsCategory.farm, AnaliticModelLevelUp.Get(curLimit));
	}

	protected override void OnBtnClick(string btn, ClickAction action)
	{
		if (btn == "btn_next")
		{
			Manager.MoveScreenBack(string.Empty);
			DataStorage.User.IncAchiev(AchievType.Level, null);
			DataStorage.User.SaveGame(false);
			TheGame.GetComponent<Gui.GuiScene>().Refresh();
		}
		else
		{
			base.OnBtnClick(btn, action);
		}
		// Runs after either branch, so a second tap cannot repeat the achievement or the save;
		// OnShow enables the buttons again.
		SetAllButtonsValid(valid: false);
	}

	private IEnumerator C_SalutFX()
	{
		for (int i = 0; i < salutCount; i++)
		{
			GameObject go = UnityEngine.Object.Instantiate(salutkitPrefab, salutPivot);
			go.SetActive(value: true);
			go.GetComponent<RectTransform>().localPosition = Vector3.zero;
			go.GetComponent<Animator>().Rebind();
			go.GetComponent<RectTransform>().localScale = salutkitPrefab.GetComponent<RectTransform>().localScale;
			Vector3 sc = go.GetComponent<RectTransform>().localScale;
			if (i % 2 == 0)
			{
				sc.x *= -1f;
			}
			go.transform.localScale = sc;
			UnityEngine.Object.Destroy(go, destroySalutAfter);
			yield return new WaitForSeconds(salutDelay);
		}
		yield return null;
	}

	public override void OnHide()
	{
		// Switches back to background music 0 after the level-up music started in OnShow.
		SoundManager.PlayBackgroundMusic(0, true);
		base.OnHide();
	}
}
