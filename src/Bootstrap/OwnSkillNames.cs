/*
 * Matches user input against a skill's identifier, name token or shown name. It also builds
 * tab-completion lists in which own skills appear by their name token instead of their internal
 * underscore form.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SkillsReworked.Bootstrap
{
    internal static class OwnSkillNames
    {
        /// <summary>
        /// True when the input names a skill by its identifier, its name token or its shown name,
        /// compared case-insensitively.
        /// </summary>
        public static bool Matches(string input, string identifier, string nameToken,
            string shownName) =>
            !string.IsNullOrEmpty(input) &&
            (string.Equals(input, identifier, StringComparison.OrdinalIgnoreCase) ||
             string.Equals(input, nameToken, StringComparison.CurrentCultureIgnoreCase) ||
             string.Equals(input, shownName, StringComparison.CurrentCultureIgnoreCase));

        /// <summary>
        /// The completion options without the internal names of the own skills, followed by each own
        /// skill's name token that is not yet in the list.
        /// </summary>
        public static List<string> TabOptions(IEnumerable<string> options, IEnumerable<(string Identifier, string NameToken)> own) {
            // Materialized once, because the sequence is read twice below.
            var skills = own.ToList();
            // An identifier becomes its internal name by replacing every character outside A to Z
            // and a to z with an underscore, so "My Skill2" becomes "My_Skill_"; a null identifier
            // counts as empty.
            var internalNames = new HashSet<string>(skills.Select(o => InternalName(o.Identifier)));
            var result = options.Where(o => !internalNames.Contains(o)).ToList();
            foreach (var (identifier, nameToken) in skills) {
                // Skips empty tokens and tokens already in the list, so no token is added twice.
                if (!string.IsNullOrEmpty(nameToken) && !result.Contains(nameToken))
                    result.Add(nameToken);
            }
            return result;
        }

        private static string InternalName(string identifier) =>
            System.Text.RegularExpressions.Regex.Replace(identifier ?? "", "[^a-zA-Z]", "_");
    }
}
