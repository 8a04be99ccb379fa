/*
 * Groups two chest popups, an info panel and a speed-up panel, under one component. Init wires
 * each panel's click into the single OnActionClick callback, tagged with the panel that fired, and
 * then hides both. A caller then opens one panel with ShowChestInfo or ShowChestSpeedUp.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Combat
{
	public class CombatChestOverHud : MonoBehaviour
	{
		public CombatChestInfo CombatChestInfo;

		public CombatChestSpeedUp CombatChestSpeedUp;

		private theGame.jmContainer _container;

		private UserCombatChest _combatChest;

		/// <summary>
		/// Receives Information or SpeedUp from the panel clicks; while it is null, clicks are
		/// dropped.
		/// </summary>
		public UnityAction<CombatChestOverHudEnum> OnActionClick;

		public enum CombatChestOverHudEnum
		{
			Information,
			SpeedUp
		}

		private void Start()
		{
		}

		private void Update()
		{
		}

		public void Init(theGame.jmContainer container, UserCombatChest combatChest)
		{
			_container = container;
			CombatChestInfo.Init(container);
			CombatChestInfo.OnActionClick = delegate
			{
				if (OnActionClick != null)
				{
					OnActionClick(CombatChestOverHudEnum.Information);
				}
			};
			CombatChestSpeedUp.Init(container, combatChest);
			CombatChestSpeedUp.OnActionClick = delegate
			{
				if (OnActionClick != null)
				{
					OnActionClick(CombatChestOverHudEnum.SpeedUp);
				}
			};
			// Both panels stay hidden after Init until a tap on the chest shows one of them.
			Hide();
		}

		public void ShowChestInfo(bool show)
		{
			CombatChestInfo.gameObject.SetActive(show);
		}

		public void ShowChestSpeedUp(bool show)
		{
			CombatChestSpeedUp.gameObject.SetActive(show);
		}

		public void Hide()
		{
			CombatChestInfo.gameObject.SetActive(false);
			CombatChestSpeedUp.gameObject.SetActive(false);
		}
	}
}
