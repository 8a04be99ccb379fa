using System;
using System.Collections.Generic;
using UnityEngine;

namespace CmdNet
{
    /// <summary>
    /// One board cell as the peers exchange it: its layers, colour, the stone's current position and the waypoints of
    /// a fall still under way.
    /// </summary>
    [Serializable]
    public class UnetStoneModel
    {
        public int PositionIndex;
        public int L0;
        public int L1;
        public int L2;
        public int L5;
        public int Color;
        public Vector3 Position;
        public List<Vector3> Positions = new List<Vector3>();
    }
}
