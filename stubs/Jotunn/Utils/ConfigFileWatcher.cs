// Stands in for Jotunn.Utils.ConfigFileWatcher: reloads a config when its file changes on disk,
// checked once a frame on the main thread.
using System;
using System.IO;
using BepInEx.Configuration;
using UnityEngine;

namespace Jotunn.Utils
{
    public class ConfigFileWatcher
    {
        public event Action OnConfigFileReloaded;

        private readonly ConfigFile config;
        private (DateTime, long) seen;
        private bool ownWrite;

        public ConfigFileWatcher(ConfigFile config)
        {
            this.config = config;
            seen = Stamp();
            // A setting changed in game is then saved by the config itself; that write is no outside edit.
            config.SettingChanged += (sender, args) => ownWrite = true;
            var go = new GameObject("ConfigFileWatcher");
            go.AddComponent<Poller>().Watcher = this;
        }

        private (DateTime, long) Stamp()
        {
            var file = new FileInfo(config.ConfigFilePath);
            return file.Exists ? (file.LastWriteTimeUtc, file.Length) : default;
        }

        private void Poll()
        {
            var now = Stamp();
            bool skip = ownWrite || now == default;
            ownWrite = false;
            if (now == seen)
                return;
            seen = now;
            if (skip)
                return;
            config.Reload();
            OnConfigFileReloaded?.Invoke();
        }

        private class Poller : MonoBehaviour
        {
            public ConfigFileWatcher Watcher;
            private void Update() => Watcher?.Poll();
        }
    }
}
