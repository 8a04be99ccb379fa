/*
 * Protobuf bodies for the board actions in the TCP combat messages: a board's stones, a swap, a
 * collected stone, a drop, a spawned stone and whose turn is next. Each is a plain field bag that
 * protobuf-net reads and writes by its ProtoMember tags.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace CmdNet
{
    /// <summary>
    /// A whole board (or part of one) in the TCP combat messages.
    /// </summary>
    [Serializable]
    [ProtoContract]
    public class pStonesModel
    {
        /// <summary>
        /// The list starts empty, so a message without stones reads back as an empty list, not
        /// null.
        /// </summary>
        [ProtoMember(1)]
        public List<pStoneModel> Stones = new List<pStoneModel>();
    }

    [Serializable]
    [ProtoContract]
    public class pSwapStonesModel
    {
        /// <summary>
        /// The tag numbers, not the field names, identify each value on the wire. Renumbering a
        /// field breaks messages shared with a side that still uses the old numbers.
        /// </summary>
        [ProtoMember(1)]
        public Int32 PositionIndex;

        [ProtoMember(2)]
        public Int32 To;
    }

    [Serializable]
    [ProtoContract]
    public class pCollectStoneModel
    {
        [ProtoMember(1)]
        public Int32 PositionIndex;

        [ProtoMember(2)]
        public Int32 NewL1;

        [ProtoMember(3)]
        public Boolean BigCombo;
    }

    [Serializable]
    [ProtoContract]
    public class pDropToStoneModel
    {
        [ProtoMember(1)]
        public Int32 PositionIndex;

        [ProtoMember(2)]
        public Int32 To;

        [ProtoMember(3)]
        public float Delay;

        [ProtoMember(4)]
        public float Duration;

        [ProtoMember(5)]
        public Boolean River;
    }

    [Serializable]
    [ProtoContract]
    public class pSpawnStoneModel
    {
        [ProtoMember(1)]
        public Int32 PositionIndex;

        [ProtoMember(2)]
        public float Offset;

        [ProtoMember(3)]
        public Int32 L1;
    }

    /// <summary>
    /// Whose turn is next (a UNetRole value).
    /// </summary>
    [Serializable]
    [ProtoContract]
    public class pSwitchMoveModel
    {
        [ProtoMember(1)]
        public Int32 Next;
    }
}
