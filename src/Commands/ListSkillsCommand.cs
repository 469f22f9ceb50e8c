using System.Linq;
using Jotunn.Entities;
using SkillsReworked.Bootstrap;
using SkillsReworked.Systems.Attributes;

namespace SkillsReworked.Commands;

public class ListSkillsCommand : ConsoleCommand
{
    public override string Name => "sr_skills";
    public override bool IsCheat => false;

    public override string Help => "Lists every skill with the text to put into the SkillsReworked config.";

    public override void Run(string[] args)
    {
        var skills = Player.m_localPlayer?.GetSkills();
        if (skills == null)
        {
            Console.instance.Print("[SkillsReworked] Load a character first.");
            return;
        }

        AttributeMappingService.BuildRegisteredSkills(skills);

        var rows = AttributeMappingService.AssignableSkills
            .Select(skillType =>
            {
                bool mapped = AttributeMappingService.TryGetAttributeFor(skillType, out AttributeId attribute);

                // Unmapped skills sort after all attributes because their order is int.MaxValue.
                return (
                    Order: mapped ? (int)attribute : int.MaxValue,
                    Name: AttributeMappingService.GetConfigEntryText(skillType),
                    Attribute: mapped ? AttributeRegistry.GetDisplayName(attribute) : "–",
                    GrantsLevelXp: AttributeMappingService.GrantsLevelXp(skillType),
                    Mapped: mapped);
            })
            .ToList();

        // Pads names to the longest so the arrows line up; an empty list yields width 0.
        int width = rows.Count == 0 ? 0 : rows.Max(r => r.Name.Length);

        Console.instance.Print("[SkillsReworked] Skill (text for the config) → attribute");
        foreach (var row in rows.OrderBy(r => r.Order))
        {
            // The Level XP flag is shown only for unmapped skills.
            string suffix = row.Mapped
                ? string.Empty
                : row.GrantsLevelXp ? "   Level XP: yes" : "   Level XP: no";
            Console.instance.Print(
                "  " + row.Name.PadRight(width) + "  → " + row.Attribute + suffix);
        }

        // Config entries that matched no known skill are listed so typos can be found.
        var unresolved = AttributeMappingService.GetUnresolvedEntries();
        if (unresolved.Count == 0)
            return;

        Console.instance.Print("[SkillsReworked] Not recognized in the config:");
        foreach (var entry in unresolved)
        {
            Console.instance.Print("  '" + entry.Text + "' in '" + entry.Setting + "'");
        }
    }
}
