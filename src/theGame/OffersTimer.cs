/*
 * Keeps the user's offer and donation pack state in step with the catalogue. Init extends the
 * user's used flags and start timestamps to the catalogue lengths and re-evaluates expiry and
 * cooldown. Update marks entries used once their display time runs out. All timing compares
 * Helper.TimeStamp with each entry's stored start time. Update indexes the user's lists by
 * catalogue position, so Init must run after the user data loads and before the first Update.
 */
using CmdNet;
using UnityEngine;

namespace theGame
{
    public class OffersTimer : TheGameComponent
    {
        public OffersTimer()
        {
        }

        public override void Init()
        {
            base.Init();
            for (int i = 0; i < DataStorage.Donat.Count; i++)
            {
                bool used = false;
                // Pads the list with false up to the catalogue size; existing flags keep their
                // stored values.
                if (DataStorage.User.UsedDonats.Count > i)
                    used = DataStorage.User.UsedDonats[i];
                else
                    DataStorage.User.UsedDonats.Add(used);
            }

            for (int i = 0; i < DataStorage.Offers.Count; i++)
            {
                bool used = false;
                if (DataStorage.User.UsedOffers.Count > i)
                    used = DataStorage.User.UsedOffers[i];
                else
                    DataStorage.User.UsedOffers.Add(used);
            }


            int counter = 0;
            for (int i = 0; i < DataStorage.Offers.Count; i++)
            {
                // New entries start their timer at the current time.
                if (DataStorage.User.OffersTimers.Count <= i)
                    DataStorage.User.OffersTimers.Add(Helper.TimeStamp);

                // Unavailable offers, and available ones beyond the first maxShowedOffers, get
                // their timer restarted on every Init. For example, with maxShowedOffers 2, only
                // the first two available offers keep counting from their stored start.
                if (!DataStorage.Offers[i].IsAvailable)
                    DataStorage.User.OffersTimers[i] = Helper.TimeStamp;
                else
                {
                    counter++;
                    if (counter > DataStorage.maxShowedOffers)
                        DataStorage.User.OffersTimers[i] = Helper.TimeStamp;
                }

                // Example with Duration 100, Cooldown 50 and a start at 0: at 120 the offer is
                // marked used, and at 160 it is marked unused again and restarts from 160. Offers
                // with Cooldown 0 are never re-armed here.
                if (DataStorage.Offers[i].Cooldown != 0)
                {
                    if ((Helper.TimeStamp - DataStorage.User.OffersTimers[i]) > DataStorage.Offers[i].Duration)
                        DataStorage.User.UsedOffers[i] = true;
                    if ((Helper.TimeStamp - DataStorage.User.OffersTimers[i]) >
                        (DataStorage.Offers[i].Duration + DataStorage.Offers[i].Cooldown))
                    {
                        DataStorage.User.UsedOffers[i] = false;
                        DataStorage.User.OffersTimers[i] = Helper.TimeStamp;
                    }
                }
            }

            // Donation packs follow the same expiry and cooldown rules, without availability or
            // the shown-offer limit.
            for (int i = 0; i < DataStorage.Donat.Count; i++)
            {
                if (DataStorage.User.DonatsTimers.Count <= i)
                    DataStorage.User.DonatsTimers.Add(Helper.TimeStamp);

                if (DataStorage.Donat[i].Cooldown != 0)
                {
                    if ((Helper.TimeStamp - DataStorage.User.DonatsTimers[i]) > DataStorage.Donat[i].Duration)
                        DataStorage.User.UsedDonats[i] = true;
                    if ((Helper.TimeStamp - DataStorage.User.DonatsTimers[i]) >
                        (DataStorage.Donat[i].Duration + DataStorage.Donat[i].Cooldown))
                    {
                        DataStorage.User.UsedDonats[i] = false;
                        DataStorage.User.DonatsTimers[i] = Helper.TimeStamp;
                    }
                }
            }
        }

        private void Update()
        {
            if (DataStorage.User != null && DataStorage.User.UserId > 0)
            {
                for (int i = 0; i < DataStorage.Offers.Count; i++)
                {
                    // This is the remaining time of the display window. Zero or less marks the
                    // entry used, and for offers only while the offer is available.
                    long timer =
                        DataStorage.Offers[i].Duration - (Helper.TimeStamp - DataStorage.User.OffersTimers[i]);
                    if (timer <= 0 && DataStorage.Offers[i].IsAvailable)
                        DataStorage.User.UsedOffers[i] = true;
                }

                for (int i = 0; i < DataStorage.Donat.Count; i++)
                {
                    long timer =
                        DataStorage.Donat[i].Duration - (Helper.TimeStamp - DataStorage.User.DonatsTimers[i]);
                    if (timer <= 0)
                        DataStorage.User.UsedDonats[i] = true;
                }
            }
        }
    }
}
