/*
 * Carries a position through protobuf messages as three tagged floats. Get turns it back into a
 * Unity Vector3.
 */
using System;
using ProtoBuf;
using UnityEngine;

namespace CmdNet
{
    /// <summary>
    /// A position in a protobuf model.
    /// </summary>
    [Serializable]
    [ProtoContract]
    public class pVector3
    {
        [ProtoMember(1)]
        public float X;

        [ProtoMember(2)]
        public float Y;

        [ProtoMember(3)]
        public float Z;

        public Vector3 Get()
        {
            return new Vector3(X, Y, Z);
        }
    }
}
