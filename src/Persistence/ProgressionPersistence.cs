/*
 * Copies the level skill and the attribute skills between the player's Skills and per-player
 * custom data. Restore records the player it ran for. Store writes only for that same player and
 * not while a migration is pending, so nothing is written until values have been restored.
 * EnsureRestored runs Restore once per player instance.
 */
using SkillsReworked.Bootstrap;
using SkillsReworked.Systems.Attributes;
using SkillsReworked.Systems.Migration;
using SkillsReworked.Systems.Progression;
using UnityEngine;

namespace SkillsReworked.Persistence;

public static class ProgressionPersistence
{
    private static Player _restoredFor;

    public static void EnsureRestored(Player player)
    {
        // Reference comparison, so a new Player object triggers a fresh restore.
        if (player != null && _restoredFor != player)
        {
            Restore(player);
        }
    }

    public static void Restore(Player player)
    {
        Skills skills = player != null ? player.GetSkills() : null;
        if (skills == null)
        {
            return;
        }

        // Set before any key checks, so a player with no saved keys still counts as restored and
        // Store can write later.
        _restoredFor = player;

        if (PlayerCustomDataStore.HasKey(player, PlayerCustomDataKeys.Level))
        {
            Skills.Skill skill = LevelSkillService.GetSkill(skills);
            if (skill != null)
            {
                // Saved level is clamped to 0..100; a stored 150 becomes 100.
                skill.m_level = Mathf.Clamp(PlayerCustomDataStore.GetNonNegativeInt(player, PlayerCustomDataKeys.Level, 0), 0, 100);
                skill.m_accumulator = Mathf.Max(0f, PlayerCustomDataStore.GetFloat(player, PlayerCustomDataKeys.LevelXp, 0f));
            }
        }

        // Attributes
        foreach (AttributeId attribute in AttributeRegistry.All)
        {
            string key = PlayerCustomDataKeys.AttributePrefix + attribute;

            if (!PlayerCustomDataStore.HasKey(player, key))
            {
                continue;
            }

            Skills.Skill attributeSkill = skills.GetSkill(AttributeRegistry.GetSkillType(attribute));
            attributeSkill.m_level = Mathf.Clamp(PlayerCustomDataStore.GetNonNegativeInt(player, key, 0), 0, AttributeRegistry.MaxLevel);
            // Only the attribute level is saved, so progress toward its next level restarts at
            // zero.
            attributeSkill.m_accumulator = 0f;
        }
    }

    public static void Store(Player player)
    {
        if (player == null || player != _restoredFor || MigrationService.IsPending)
        {
            return;
        }

        Skills skills = player.GetSkills();
        if (skills == null)
        {
            return;
        }

        // TryGetValue skips the level keys when the skill has no entry yet.
        if (skills.m_skillData.TryGetValue(SkillsReworkedPlugin.LevelSkillType, out Skills.Skill levelSkill))
        {
            // The fractional level is floored; 12.7 is saved as 12.
            PlayerCustomDataStore.SetNonNegativeInt(player, PlayerCustomDataKeys.Level, Mathf.FloorToInt(levelSkill.m_level));
            PlayerCustomDataStore.SetFloat(player, PlayerCustomDataKeys.LevelXp, Mathf.Max(0f, levelSkill.m_accumulator));
        }

        // Attributes
        foreach (AttributeId attribute in AttributeRegistry.All)
        {
            // Writes a key for every registered attribute, so the next Restore finds them all.
            PlayerCustomDataStore.SetNonNegativeInt(player, PlayerCustomDataKeys.AttributePrefix + attribute, AttributePointService.GetAttributeLevel(skills, attribute));
        }
    }
}
