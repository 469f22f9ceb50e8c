// Stands in for Jotunn.Entities.CustomLocalization: one plug-in's word tables, per language.
using System.Collections.Generic;

namespace Jotunn.Entities
{
    public class CustomLocalization
    {
        private const string Fallback = "English";
        private readonly Dictionary<string, Dictionary<string, string>> tables = new Dictionary<string, Dictionary<string, string>>();

        public void AddTranslation(string language, Dictionary<string, string> words)
        {
            if (!tables.TryGetValue(language, out var table))
                tables[language] = table = new Dictionary<string, string>();
            foreach (var pair in words)
                table[pair.Key] = pair.Value;

            // Already running: the words take effect now, not only at the next language setup.
            var loc = Localization.instance;
            if (loc != null && (language == Fallback || language == loc.GetSelectedLanguage()))
                AddWordsTo(loc, loc.GetSelectedLanguage());
        }

        /// <summary>Adds the words of the language, with English for keys it lacks.</summary>
        internal void AddWordsTo(Localization loc, string language)
        {
            if (tables.TryGetValue(Fallback, out var english))
                foreach (var pair in english)
                    loc.AddWord(pair.Key, pair.Value);
            if (language != Fallback && tables.TryGetValue(language, out var table))
                foreach (var pair in table)
                    loc.AddWord(pair.Key, pair.Value);
        }
    }
}
