using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SkillsReworked.Systems.Attributes
{
    /// <summary>
    /// The one place that knows how a skill-name csv list is split, printed and rewritten.
    ///
    /// Format per entry: <c>Display Name (id)</c>, comma separated. The id is authoritative and
    /// whatever precedes it is decoration. Bare names and bare ids remain readable.
    /// </summary>
    public static class SkillListText
    {
        /// <summary>Entries of a csv list, trimmed, empties dropped, file order.</summary>
        public static IEnumerable<string> Split(string csv)
        {
            if (string.IsNullOrWhiteSpace(csv))
            {
                yield break;
            }

            foreach (var raw in csv.Split(','))
            {
                var entry = raw.Trim();
                if (entry.Length > 0)
                {
                    yield return entry;
                }
            }
        }

        /// <summary>
        /// True when the entry ends in <c>(id)</c> with a positive decimal id and returns it.
        /// Whatever precedes the brackets is ignored.
        /// </summary>
        public static bool TryParseExplicitId(string entry, out int id)
        {
            id = 0;
            if (entry == null)
            {
                return false;
            }

            var trimmed = entry.Trim();
            // Only a trailing bracket counts; "Axes (0) extra" is not an explicit id.
            if (!trimmed.EndsWith(")", StringComparison.Ordinal))
            {
                return false;
            }

            var open = trimmed.LastIndexOf('(');
            if (open < 0)
            {
                return false;
            }

            // The substring keeps everything between the last "(" and the final ")", so "Name
            // (12)" yields "12" and "Name ()" yields nothing and fails.
            var digits = trimmed.Substring(open + 1, trimmed.Length - open - 2).Trim();
            return digits.Length > 0 && digits.All(char.IsDigit)
                   && int.TryParse(digits, out id) && id > 0;
        }

        /// <summary>
        /// The canonical entry text: display name followed by its id in brackets. Any
        /// comma or bracket inside names is replaced by a space so the entry cannot be split
        /// apart, whitespace runs are squeezed to single spaces, and an
        /// empty name falls back to the bare id.
        /// </summary>
        public static string Format(string displayName, int id)
        {
            var builder = new StringBuilder();
            foreach (var c in displayName ?? string.Empty)
            {
                // Stripping commas and brackets keeps Split and TryParseExplicitId reading back
                // the same single entry and id.
                builder.Append(c is ',' or '(' or ')' ? ' ' : c);
            }

            var cleaned = string.Join(" ", builder.ToString().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            return cleaned.Length == 0 ? id.ToString() : $"{cleaned} ({id})";
        }

        /// <summary>
        /// Positive skill ids a name hash may map to: its absolute value and, where different,
        /// the hash with its sign bit cleared. Nothing for zero or <see cref="int.MinValue"/>.
        /// </summary>
        public static IEnumerable<int> HashCandidates(int hash)
        {
            // Math.Abs throws on int.MinValue, so that hash is skipped before it is taken.
            if (hash == int.MinValue || hash == 0)
            {
                yield break;
            }

            var abs = Math.Abs(hash);
            yield return abs;
            // For example, hash -5 gives abs 5 and masked 2147483643; both are tried against the
            // registered skills.
            var masked = hash & int.MaxValue;
            if (masked != abs)
            {
                yield return masked; // the masked rule, for any hash whose sign bit is set
            }
        }

        /// <summary>
        /// The rewrite primitive for a config list: removes every entry whose resolved id is in
        /// <paramref name="removeIds" />, appends <paramref name="append" /> pairs (id,
        /// text) unless that id is already present, and writes the rest back exactly as they
        /// were, keeping their spelling and position.
        /// </summary>
        public static string Rewrite(
            string csv,
            Func<string, int?> resolve,
            ICollection<int> removeIds,
            IEnumerable<KeyValuePair<int, string>> append)
        {
            var survivors = new List<string>();
            var ids = new HashSet<int>();
            foreach (var entry in Split(csv))
            {
                var id = resolve(entry);
                // Entries that do not resolve are never removed; they are kept as written so
                // unknown or future skills survive a rewrite.
                if (id != null && removeIds.Contains(id.Value))
                {
                    continue;
                }

                survivors.Add(entry);
                if (id != null)
                {
                    ids.Add(id.Value);
                }
            }

            foreach (var pair in append)
            {
                // Adding to the id set also stops two appended pairs with the same id from both
                // being written.
                if (ids.Add(pair.Key))
                {
                    survivors.Add(pair.Value);
                }
            }

            // The result is joined without spaces, so a rewritten list can differ from the
            // original text even when the same entries survive.
            return string.Join(",", survivors);
        }
    }
}
