/*
 * Prints each assignable skill's config text and owning attribute, and for unowned skills whether
 * they grant level XP. It then prints any config entries AttributeMappingService could not
 * resolve. The mapping is first rebuilt from the local player's Skills, so the output reflects the
 * skills registered so far.
 */
using System.Collections.Generic;
using System.Linq;
using SeldaTra.Commands;
using SkillsReworked.Bootstrap;
using SkillsReworked.Systems.Attributes;

namespace SkillsReworked.Commands
{
    /// <summary>
    /// Lists every skill with the text to put into the SkillsReworked config and the attribute it belongs to,
    /// followed by config entries that were not recognized.<br/>
    /// Usage: sr_skills
    /// </summary>
    public class ListSkillsCommand : ModCommand
    {
        public override string Name => "sr_skills";
        public override bool IsCheat => false;
        public override string Help => "Lists every skill with the text to put into the SkillsReworked config.";

        public override void Run(CommandInput input) => Run(input.Args);
        private void Run(string[] args)
        {
            // Without a loaded character, there is no Skills to map.
            var skills = Player.m_localPlayer?.GetSkills();
            if (skills == null)
            {
                Console.instance.Print("[SkillsReworked] Load a character first.");
                return;
            }

            AttributeMappingService.BuildRegisteredSkills(skills);

            var rows = new List<(int Attribute, string Config, string Owner, bool GrantsLevelXp, bool Assigned)>();
            foreach (var type in AttributeMappingService.AssignableSkills)
            {
                var assigned = AttributeMappingService.TryGetAttributeFor(type, out var attribute);
                // Unassigned skills get int.MaxValue, so they sort after every attribute.
                rows.Add((assigned ? (int)attribute : int.MaxValue,
                    AttributeMappingService.GetConfigEntryText(type),
                    assigned ? AttributeRegistry.GetDisplayName(attribute) : "–",
                    AttributeMappingService.GrantsLevelXp(type),
                    assigned));
            }

            // Pads the config column to its longest entry so the arrows line up; an empty list
            // gives a width of 0.
            var width = rows.Count == 0 ? 0 : rows.Max(r => r.Config.Length);

            Console.instance.Print("[SkillsReworked] Skill (text for the config) → attribute");
            // OrderBy is stable, so the skills of one attribute keep the order of
            // AssignableSkills.
            foreach (var row in rows.OrderBy(r => r.Attribute))
            {
                // The Level XP note is only shown for skills not owned by an attribute.
                var tail = row.Assigned
                    ? string.Empty
                    : (row.GrantsLevelXp ? "   Level XP: yes" : "   Level XP: no");
                Console.instance.Print($"  {row.Config.PadRight(width)}  → {row.Owner}{tail}");
            }

            var unresolved = AttributeMappingService.GetUnresolvedEntries();
            // The second section is printed only when some entry was not recognized.
            if (unresolved.Count == 0)
                return;

            Console.instance.Print("[SkillsReworked] Not recognized in the config:");
            foreach (var entry in unresolved)
            {
                Console.instance.Print($"  '{entry.Text}' in '{entry.Setting}'");
            }
        }
    }
}
