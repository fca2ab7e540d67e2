// Stand-in: the central server's side of emergency mode.
using System;

namespace CentralServer
{
    static class Emergency
    {
        /// <summary>
        /// The token for an activation key "TTT-mmm" at the given UTC time, by the rule that
        /// RMSCommunicator.ActivateEmergencyMode checks; null when the key is malformed.
        /// </summary>
        public static int? Token(string key, DateTime utc)
        {
            string[] parts = key.Split('-');
            if (parts.Length != 2 || !int.TryParse(parts[0], out int a1) || !int.TryParse(parts[1], out int a2))
                return null;

            return (a1 ^ a2) ^ (utc.Year ^ utc.Month ^ utc.Day ^ utc.Hour ^ utc.Minute / 15 * 1500);
        }
    }
}
