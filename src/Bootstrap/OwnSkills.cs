/*
 * Keeps a process-wide list of skills registered through SkillManager, each with its identifier,
 * name token and derived skill type. Register creates the skill without death loss and appends an
 * entry. TryFind walks the list in registration order and returns the first entry whose
 * identifier, token or localized name matches.
 */
using System.Collections.Generic;
using SkillManager;
using SkillsReworked.Systems.Migration;
using UnityEngine;

namespace SkillsReworked.Bootstrap;

/// <summary>
/// Skills this mod registers with SkillManager, recorded so they can be found by name
/// in the skill lists.
/// </summary>
internal static class OwnSkills {
    internal readonly struct Entry {
        public readonly string Identifier;
        public readonly string NameToken;
        public readonly Skills.SkillType Type;

        public Entry(string identifier, string nameToken, Skills.SkillType type) {
            Identifier = identifier;
            NameToken = nameToken;
            Type = type;
        }
    }

    private static readonly List<Entry> Registered = new List<Entry>();

    public static IReadOnlyList<Entry> All => Registered;

    /// <summary>Registers a skill with SkillManager (no skill loss on death) and records it
    /// for the skill lists.</summary>
    public static Skill Register(string identifier, string nameToken, Sprite icon, float gainFactor = 1f) {
        var skill = new Skill(identifier, icon) {
            SkillGainFactor = gainFactor,
            SkillLoss = 0
        };
        // Skill.fromName derives the type from the identifier; registering the same identifier
        // twice records a second entry, and TryFind returns the first.
        Registered.Add(new Entry(identifier, nameToken, Skill.fromName(identifier)));
        return skill;
    }

    /// <summary>Finds an own skill by its identifier, its name token
    /// or its current localized display name, case-insensitive.</summary>
    public static bool TryFind(string name, out Entry entry) {
        foreach (var candidate in Registered) {
            if (OwnSkillNames.Matches(name, candidate.Identifier, candidate.NameToken, ShownName(candidate.Type))) {
                entry = candidate;
                return true;
            }
        }

        entry = default;
        return false;
    }

    /// <summary>
    /// Falls back to the enum's own text when no localization instance exists.
    /// </summary>
    public static string ShownName(Skills.SkillType type) =>
        Localization.instance != null ? Localization.instance.Localize("$skill_" + (int)type) : type.ToString();
}
