/*
 * Restores hearts over time, each frame, while a user with a positive UserId is loaded, working
 * directly on the stored user's Hearts and HeartsTimer.
 */
using CmdNet;
using UnityEngine;

namespace theGame
{
    internal class HeartsTimer : TheGameComponent
    {
        private int _hearts = -1;
        private float _addTimer = -1;

        public HeartsTimer()
        {
        }

        private void Update()
        {
            if (DataStorage.User != null && DataStorage.User.UserId > 0)
            {
                if (DataStorage.User.Hearts < DataStorage.Constants.Hearts.MaxCount)
                {
                    // A zero timer means no countdown is running, so one starts at now plus
                    // RecoveryTime. Reaching the maximum resets the timer to zero.
                    if (DataStorage.User.HeartsTimer == 0)
                        DataStorage.User.HeartsTimer = Helper.TimeStamp + DataStorage.Constants.Hearts.RecoveryTime;

                    if (DataStorage.User.HeartsTimer < Helper.TimeStamp)
                    {
                        DataStorage.User.Hearts += 1;
                        // The deadline advances from its old value, not from now. After a long
                        // absence, one heart is added per frame until caught up. Example: with
                        // RecoveryTime 300, deadline 1000 and now 1700, three frames add three
                        // hearts and leave the deadline at 1900, if the maximum is not reached
                        // first.
                        DataStorage.User.HeartsTimer += DataStorage.Constants.Hearts.RecoveryTime;
                    }
                }
                else
                    DataStorage.User.HeartsTimer = 0;
            }
        }
    }
}
