/*
 * Shows a popup of weighted chest rewards, each row with its share of the total weight. Awake
 * clones the template row five times into the list, wires both buttons to close the popup, and
 * starts hidden. Init then opens it, sorts rewards from heaviest down and fills rows in that
 * order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace Gui
{
    public class PvpChestItemRewards : MonoBehaviour
    {
        public PvpChestItemReward Item;
        public ListComponent ListItems;
        public BtnComponent MaskBtnComponent;
        public BtnComponent ExitBtnComponent;

        List<PvpChestItemReward> chestItemRewards = new List<PvpChestItemReward>();

        private void Awake()
        {
            ListItems.Init();

            // The pool is fixed at five rows, so rewards after the fifth get no row.
            for (var i = 0; i < 5; i++)
            {
                var tmp = Instantiate<PvpChestItemReward>(Item, Item.transform.parent);
                tmp.transform.localScale = Vector3.one;
                tmp.transform.position = Vector3.zero;

                ListItems.AddItem(tmp.GetComponent<ListComponentChild>());
                chestItemRewards.Add(tmp);

                tmp.gameObject.SetActive(false);
            }

            MaskBtnComponent.OnClickAction = () =>
                {
                    Show(false);
                };

            ExitBtnComponent.OnClickAction = () =>
                {
                    Show(false);
                };
            Show(false);
        }

        public void Show(bool show)
        {
            gameObject.SetActive(show);
        }

        void Update()
        { 
        }

        public void Init(theGame.jmContainer container)
        {
            Show(true);

            // Sorts the container's own list in place, so callers see the new order.
            container.reward.Sort((t1, t2) =>
                {
                    return t2.weight.CompareTo(t1.weight);
                });

            // The total covers every reward, including any without a row.
            float total = 0;
            foreach (var t in container.reward)
            {
                total += t.weight;
            }

            for (var i = 0; i < chestItemRewards.Count; i++)
            {
                if (container.reward.Count <= i)
                {
                    chestItemRewards[i].gameObject.SetActive(false);
                    continue;
                }

                // For weights 6, 3 and 1, the total is 10, so the rows get 0.6, 0.3 and 0.1.
                chestItemRewards[i].Init(container.reward[i].GetRewards(), container.reward[i].weight / total);
            }

            ListItems.SetIndex(0, container.reward.Count);
        }
    }
}
