using System.Collections.Generic;

namespace CmdNet
{
    /// <summary>The analytics batches that failed to send, waiting for TimeSendAnalytic to send them again.</summary>
    public static class AnaliticStorage
    {
        private static readonly List<string> _payloads = new List<string>();

        public static bool IsEmpty()
        {
            return _payloads.Count == 0;
        }

        internal static void Add(string payload)
        {
            _payloads.Add(payload);
        }

        /// <summary>Sends every kept batch again; those that fail again come back here.</summary>
        public static void Send()
        {
            string[] payloads = _payloads.ToArray();
            _payloads.Clear();
            foreach (string payload in payloads)
            {
                new CmdAnalitics(payload).DoIt();
            }
        }
    }
}
