/*
 * Shows a running chest's name, remaining time and diamond cost to finish it now. Init fills the
 * texts and routes the open button to OnActionClick. Update then refreshes the time and cost each
 * frame until the timer runs out.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using utils;

namespace Combat
{
	public class CombatChestSpeedUp : MonoBehaviour
	{
		public Text NameChest;

		public Text TimerChest;

		public Text CostOpenChest;

		public BtnComponent BtnOpenChest;

		private theGame.jmContainer _container;

		private UserCombatChest _combatChest;

		public UnityAction OnActionClick;

		private void Start()
		{
		}

		private void Update()
		{
			// Needs Init first, since _combatChest is read every frame. Once Timer falls behind
			// TimeStamp, e.g. 1000 against 1010 giving -10, the panel hides itself.
			int deltaTime = (int)(_combatChest.Timer - Helper.TimeStamp);
			TimerChest.text = Helper.GetReadableDeltaTime(deltaTime, 2);
			CostOpenChest.text = GetCost().ToString();
			if (_combatChest.Timer - Helper.TimeStamp < 0)
			{
				gameObject.SetActive(false);
			}
		}

		private int GetCost()
		{
			// The cost is looked up from the same whole seconds left that the timer text shows.
			int deltaTime = (int)(_combatChest.Timer - Helper.TimeStamp);
			return DataStorage.Constants.ChestTimerCost.GetVal(deltaTime);
		}

		public void Init(theGame.jmContainer container, UserCombatChest combatChest)
		{
			_container = container;
			_combatChest = combatChest;
			int deltaTime = (int)(_combatChest.Timer - Helper.TimeStamp);
			NameChest.text = Lang.Get(_container.name);
			TimerChest.text = Helper.GetReadableDeltaTime(deltaTime, 2);
			CostOpenChest.text = GetCost().ToString();
			BtnOpenChest.OnClickAction = delegate
			{
				if (OnActionClick != null)
				{
					OnActionClick();
				}
			};
		}
	}
}
