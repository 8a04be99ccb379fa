using CmdNet;
using theGame;

namespace Combat
{
    /// <summary>
    /// One of the user's PvP chest slots: which chest (container id) it holds, its slot position and
    /// its opening timer. A position of -1 marks a free slot; a timer of -1 means the chest is not
    /// being opened yet, otherwise it is the time stamp when the chest is open.
    /// </summary>
    public class UserCombatChest
    {
        public string ChestId = string.Empty;
        public int ChestPosition = -1;
        public long Timer = -1;

        /// <summary>
        /// A free slot.
        /// </summary>
        public UserCombatChest()
        {
        }

        /// <summary>
        /// A slot read from the saved profile.
        /// </summary>
        public UserCombatChest(CombatChestModel model)
        {
            ChestId = model.ChestId;
            ChestPosition = model.ChestPosition;
            Timer = model.Timer;
        }

        /// <summary>
        /// A new chest of the container put into slot pos; its opening has not started.
        /// </summary>
        public UserCombatChest(jmContainer container, int pos)
        {
            ChestId = container.id;
            ChestPosition = pos;
            Timer = -1;
        }

        /// <summary>
        /// The slot in its saved form.
        /// </summary>
        public CombatChestModel Get()
        {
            return new CombatChestModel
            {
                ChestId = ChestId,
                ChestPosition = ChestPosition,
                Timer = Timer
            };
        }
    }
}
