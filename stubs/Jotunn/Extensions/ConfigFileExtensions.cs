// Stands in for Jotunn's ConfigFile extension BindConfigInOrder: sections are numbered "N - Name"
// in the order they are first bound, entries keep their bind order, synced entries are admin-only.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Managers;

namespace Jotunn.Extensions
{
    /// <summary>
    /// Binds config entries under sections numbered by first bind, ordering entries 0, -1, -2
    /// within each section, per file; synced entries become admin-only and tracked by
    /// SynchronizationManager.
    /// </summary>
    public static class ConfigFileExtensions
    {
        private class Layout
        {
            public readonly Dictionary<string, int> SectionNumbers = new Dictionary<string, int>();
            public readonly Dictionary<string, int> NextOrder = new Dictionary<string, int>();
        }

        private static readonly ConditionalWeakTable<ConfigFile, Layout> Layouts = new ConditionalWeakTable<ConfigFile, Layout>();

        public static ConfigEntry<T> BindConfigInOrder<T>(this ConfigFile config, string section, string key, T defaultValue,
            string description, bool synced = true, AcceptableValueBase acceptableValues = null)
        {
            var layout = Layouts.GetOrCreateValue(config);
            if (!layout.SectionNumbers.TryGetValue(section, out int number))
                layout.SectionNumbers[section] = number = layout.SectionNumbers.Count + 1;
            layout.NextOrder.TryGetValue(section, out int order);
            layout.NextOrder[section] = order - 1;

            var attributes = new ConfigurationManagerAttributes { IsAdminOnly = synced, Order = order };
            var entry = config.Bind(new ConfigDefinition($"{number} - {section}", key), defaultValue,
                new ConfigDescription(description, acceptableValues, attributes));
            if (synced)
                SynchronizationManager.Instance.Track(entry);
            return entry;
        }
    }
}
