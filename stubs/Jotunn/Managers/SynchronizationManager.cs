// Stands in for Jotunn's SynchronizationManager: the admin state and the sending of changed
// admin-only config values to the server.
using System;
using System.Collections.Generic;
using BepInEx.Configuration;

namespace Jotunn.Managers
{
    public class SynchronizationManager
    {
        private static SynchronizationManager instance;
        public static SynchronizationManager Instance => instance ??= new SynchronizationManager();

        /// <summary>Stands in for the server's answer whether the local player is an admin; the host sets it.</summary>
        public bool PlayerIsAdmin { get; set; }

        // Admin-only entries with the value the server last got (at bind: the shared start value).
        private readonly Dictionary<ConfigEntryBase, string> lastSent = new Dictionary<ConfigEntryBase, string>();

        internal void Track(ConfigEntryBase entry) => lastSent[entry] = entry.GetSerializedValue();

        /// <summary>Sends the admin-only values changed since the last send.</summary>
        private void SynchronizeChangedConfig()
        {
            if (ZNet.GetConnectionStatus() != ZNet.ConnectionStatus.Connected)
                throw new InvalidOperationException("not connected");
            int sent = 0;
            foreach (var entry in new List<ConfigEntryBase>(lastSent.Keys))
            {
                string value = entry.GetSerializedValue();
                if (value == lastSent[entry])
                    continue;
                lastSent[entry] = value;
                sent++;
            }
            Logger.LogInfo($"Sent {sent} changed config value(s) to the server");
        }
    }
}
