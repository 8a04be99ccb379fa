/*
 * Handles taps on a chest in the world and the replies from its popup HUD. A tap is routed by the
 * chest's timer: a negative timer shows the info panel, a timer already past opens the chest, and
 * a running timer shows the speed-up panel. Confirming in the info panel starts the countdown,
 * while paying diamonds in the speed-up panel opens the chest at once; both paths save the game.
 */
using UnityEngine;

namespace Combat
{
	public class CombatChestView : FarmSelectable
	{
		private CombatChest _combatChest;

		private CombatChestOverHud _overHud;

		private void Awake()
		{
			_combatChest = GetComponent<CombatChest>();
			_overHud = _combatChest.OverHud;
			_overHud.OnActionClick = OnClickAction;
		}

		private void Update()
		{
		}

		public void OpenChest()
		{
			_combatChest.ChestAnimation.PlayAnimation(_combatChest.CombatChestInfo.ChestId, CombatChestAnimation.AnimationState.Open);
			// When the reward window closes, the timer and position are set to -1 and the owner is
			// asked to delete this chest object.
			CombatChestRewardWnd.ShowChestReward(_combatChest.Container, _combatChest.CombatChestInfo, delegate
			{
				_combatChest.CombatChestInfo.Timer = -1L;
				_combatChest.CombatChestInfo.ChestPosition = -1;
				if (_combatChest.OnActionDeleteChest != null)
				{
					_combatChest.OnActionDeleteChest(base.gameObject);
				}
			});
		}

		public override void OnClick()
		{
			base.OnClick();
			if (_combatChest.OnActionHideHud != null)
			{
				_combatChest.OnActionHideHud();
			}
			if (_combatChest.CombatChestInfo.Timer < 0)
			{
				_overHud.ShowChestInfo(true);
			}
			else if (_combatChest.CombatChestInfo.Timer < Helper.TimeStamp)
			{
				OpenChest();
			}
			else
			{
				_overHud.ShowChestSpeedUp(true);
			}
		}

		private void OnClickAction(CombatChestOverHud.CombatChestOverHudEnum state)
		{
			switch (state)
			{
			case CombatChestOverHud.CombatChestOverHudEnum.Information:
			{
				_overHud.ShowChestInfo(false);
				// Only one chest counts down at a time: if another is already opening, that
				// chest's speed-up panel is shown instead.
				CombatChest combatChest = _combatChest.CombatBuild.CheckOpenChest();
				if (combatChest != null)
				{
					combatChest.OverHud.ShowChestSpeedUp(true);
					break;
				}
				// The countdown runs from now for the container's openingTime.
				_combatChest.CombatChestInfo.Timer = Helper.TimeStamp + _combatChest.Container.openingTime;
				_combatChest.ChestAnimation.PlayAnimation(_combatChest.CombatChestInfo.ChestId, CombatChestAnimation.AnimationState.Complete);
				DataStorage.User.SaveGame(false);
				break;
			}
			case CombatChestOverHud.CombatChestOverHudEnum.SpeedUp:
			{
				DbRes res = DataStorage.User.GetRes("diamond");
				int deltaTime = (int)(_combatChest.CombatChestInfo.Timer - Helper.TimeStamp);
				int val = DataStorage.Constants.ChestTimerCost.GetVal(deltaTime);
				// The balance must exceed the cost, so a balance exactly equal to the cost sends
				// the player to the bank screen.
				if (res.Val > val)
				{
					DataStorage.User.PayRes("diamond", val);
					_combatChest.CombatChestInfo.Timer = 123L;
					OpenChest();
					DataStorage.User.SaveGame(false);
				}
				else
				{
					ScreenManager.CurManager.SwitchScreen("bank real");
				}
				break;
			}
			}
		}
	}
}
