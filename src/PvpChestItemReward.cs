/*
 * Fills a chest's reward panel with one slot per random resource, showing its icon, localized name
 * and amount range, plus the chance text.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PvpChestItemReward : MonoBehaviour
{
    public PvpChestItemPartReward[] Rewards;

    public Text TextProcReward;
    

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Init(List<DbResRandom> ress,float proc)
    {
        gameObject.SetActive(true);


        for (int i = 0; i < Rewards.Length; i++)
        {
            // Slots beyond the list are hidden, and list entries beyond the slots are not shown.
            if (ress.Count <= i)
            {
                Rewards[i].gameObject.SetActive(false);
            }
            else
            {
                var dbRes = DataStorage.Resources[ress[i].Id];

                Rewards[i].gameObject.SetActive(true);

                string icon,name,val;
                icon = ress[i].Cfg.Graphics.Icon;
                name = utils.Lang.Get(dbRes.Localized.Name);
                // A minimum of 2 and a maximum of 5 give "2-5".
                val = ress[i].ValMin+"-" + ress[i].ValMax;

                Rewards[i].Init(icon, name, val);
            }
        }
        // proc is a fraction, so 0.25 becomes "25.0 %".
        TextProcReward.text = utils.Lang.Get("i_pvp_chance_reward", (proc*100).ToString("0.0")+" %");
    }
}
