using CmdNet;
using UnityEngine;

namespace theGame
{
    /// <summary>
    /// Adds no behaviour beyond TheGameComponent.
    /// </summary>
    internal class SessionTimeManager : TheGameComponent
    {
        public SessionTimeManager()
        {
        }

        // Use this for initialization
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }
    }
}
