/*
 * Adapts ServerSync's ConfigSync to IConfigSyncSink, so each config entry passed to Add is
 * registered with ConfigSync.
 */
using BepInEx.Configuration;
using SeldaTra.Config;
using ServerSync;

namespace SkillsReworked.Integration
{
    internal sealed class ServerSyncSink : IConfigSyncSink
    {
        private readonly ConfigSync _sync;
        public ServerSyncSink(ConfigSync sync) => _sync = sync;
        public void Add<T>(ConfigEntry<T> entry) => _sync.AddConfigEntry(entry);
    }
}
