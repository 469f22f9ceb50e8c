using HarmonyLib;
using SkillsReworked.Bootstrap;
using SkillsReworked.Systems.Attributes;
using SkillsReworked.Systems.Progression;
using SkillsReworked.UI.LevelHud;
using UnityEngine;

namespace SkillsReworked.Patches.SkillSystem;

[HarmonyPatch(typeof(Skills), nameof(Skills.OnDeath))]
public static class SkillsOnDeathPatch
{
    /// <summary>
    /// Takes control of the death penalty entirely.
    /// Vanilla skills are lowered the vanilla way; the Level skill loses the configured
    /// fraction (<see cref="ModConfig.DeathXpLossFraction"/>) of a level.
    /// </summary>
    private static bool Prefix(Skills __instance)
    {
        // Returning false skips vanilla OnDeath in every case, including these early exits, so
        // vanilla never applies its own lowering.
        if (__instance == null)
            return false;

        Player player = __instance.m_player;
        if (player == null)
            return false;

        LowerVanillaSkills(__instance, player);

        // Vanilla skills are lowered before this check, so they still lose levels when no Level
        // skill exists.
        if (LevelSkillService.GetSkill(__instance) == null) // no level skill — nothing to lose.
            return false;

        // Clamped to 0..1, so a config of 1.5 costs one full level and a negative value costs
        // nothing.
        float fraction = Mathf.Clamp01(ModConfig.DeathXpLossFraction);
        if (LevelProgressionService.ApplyDeathFractionLoss(__instance, fraction) && fraction > 0f)
        {
            string template = Localization.instance != null
                ? Localization.instance.Localize("$m2_sr_death_loss")
                : "You lost {0}% of a Level on death.";
            // Example: fraction 0.25 gives "25", shown as "You lost 25% of a Level on death."
            string message = string.Format(template, (fraction * 100f).ToString("0"));
            player.Message(MessageHud.MessageType.TopLeft, message);
        }

        LevelXpHudController.RefreshForLocalPlayer();

        return false;
    }

    /// <summary>
    /// Applies the vanilla death lowering to the vanilla skills only.
    /// </summary>
    private static void LowerVanillaSkills(Skills skills, Player player)
    {
        // same lowering, applied to the vanilla skills only
        float loss = skills.m_DeathLowerFactor * Game.m_skillReductionRate;
        bool lowered = false;

        foreach (var kv in skills.m_skillData)
        {
            // Only vanilla skills above zero are lowered; mapped and custom skills keep their
            // level here.
            if (kv.Value == null || kv.Value.m_level <= 0f || !AttributeMappingService.IsVanillaSkill(kv.Key))
                continue;

            // Example: level 40 with loss 0.05 drops to 38; the accumulator is also cleared so
            // progress toward the next level is lost.
            kv.Value.m_level -= kv.Value.m_level * loss;
            kv.Value.m_accumulator = 0f;
            lowered = true;
        }

        if (lowered && loss > 0f)
        {
            player.Message(MessageHud.MessageType.TopLeft, "$msg_skills_lowered");
        }
    }
}
