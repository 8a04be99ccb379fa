/*
 * protobuf-net message contracts for destroying and placing stones, with a ProtoMember tag on each
 * field. Those tags, not the field names, identify fields on the wire, so changing a number breaks
 * reading of data already encoded.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace CmdNet
{
    [Serializable]
    [ProtoContract]
    public class pDestroyStoneModel
    {
        [ProtoMember(1)]
        public Int32 PositionIndex;

        [ProtoMember(2)]
        public Boolean Cleanup;
        
        [ProtoMember(3)]
        public float Delay;
    }
    
    [Serializable]
    [ProtoContract]
    public class pStoneModel
    {
        [ProtoMember(1)]
        public Int32 PositionIndex;

        [ProtoMember(2)]
        public Int32 L0;
        
        [ProtoMember(3)]
        public Int32 L1;
        
        [ProtoMember(4)]
        public Int32 L2;
        
        [ProtoMember(5)]
        public Int32 L5;
        
        [ProtoMember(6)]
        public Int32 Color;
        
        [ProtoMember(7)]
        public pVector3 Position;
        
        /// <summary>
        /// Starts as an empty list, so a message without this field still yields a usable list.
        /// </summary>
        [ProtoMember(8)]
        public List<pVector3> Positions = new List<pVector3>();
    }
}
