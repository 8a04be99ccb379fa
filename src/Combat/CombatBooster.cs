using UnityEngine;
using UnityEngine.Events;

namespace Combat
{
    /// <summary>
    /// The boost buttons of a PvP battle (children btn_buster0..2); a press reports the item and its index, which
    /// is also the index of the battle screen's effect for it.
    /// </summary>
    public class CombatBooster : ExtMonoBeh
    {
        private static readonly string[] BoostIds = { "sunburst", "thunderHammer", "pyrotechnics" };

        private readonly CombatBoostItem[] _items = new CombatBoostItem[3];

        public UnityAction<CombatBoostItem, int> OnActionUserBoostItem;

        private void Awake()
        {
            for (int i = 0; i < _items.Length; i++)
            {
                _items[i] = GetChild<CombatBoostItem>("btn_buster" + i);
                _items[i].OnUse = OnUse;
            }
        }

        /// <summary>
        /// Shows the player's boosts, none selected.
        /// </summary>
        public void Init()
        {
            for (int i = 0; i < _items.Length; i++)
            {
                _items[i].Setup(BoostIds[i]);
            }
        }

        public void CancelBoosters()
        {
            foreach (CombatBoostItem item in _items)
            {
                item.UnSelect();
            }
        }

        private void OnUse(BoostItem item)
        {
            if (OnActionUserBoostItem != null)
            {
                OnActionUserBoostItem((CombatBoostItem)item, System.Array.IndexOf(_items, item));
            }
        }
    }
}
