using theGame;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Combat
{
    /// <summary>
    /// Panel that shows a container's localized name and readable opening time, and forwards its
    /// open button to whatever OnActionClick holds.
    /// </summary>
    public class CombatChestInfo : MonoBehaviour
    {
        public Text NameChest;
        public Text TimeOpenChest;
        public BtnComponent BtnOpenChest;

        public UnityAction OnActionClick;

        // Use this for initialization
        void Awake()
        {
            // The lambda reads OnActionClick at click time, so the action can be set or replaced
            // after Awake, and a click with no action does nothing.
            this.BtnOpenChest.OnClickAction = () =>
            {
                if (OnActionClick != null)
                {
                    OnActionClick();
                }
            };
        }

        // Update is called once per frame
        void Update()
        {
        }

        public void Init(jmContainer info)
        {
            NameChest.text = utils.Lang.Get(info.name);
            TimeOpenChest.text = Helper.GetReadableDeltaTime(info.openingTime, 2);
        }
    }
}
