/*
 * Replaces the vanilla death handling of Skills. Vanilla skills are lowered first, then a
 * configured fraction of a level is taken from the level progression and the level HUD is
 * refreshed. The prefix always returns false, so the original OnDeath never runs.
 */
using HarmonyLib;
using SkillsReworked.Bootstrap;
using SkillsReworked.Systems.Attributes;
using SkillsReworked.Systems.Progression;
using SkillsReworked.UI.LevelHud;
using UnityEngine;

namespace SkillsReworked.Patches.SkillSystem
{
    [HarmonyPatch(typeof(Skills), nameof(Skills.OnDeath))]
    public static class SkillsOnDeathPatch
    {
        /// <summary>
        /// Priority.First places this prefix ahead of other prefixes on OnDeath.
        /// </summary>
        [HarmonyPriority(Priority.First)]
        private static bool Prefix(Skills __instance)
        {
            if (__instance == null)
                return false;

            var player = __instance.m_player;
            if (player == null)
                return false;

            LowerVanillaSkills(__instance, player);

            // Without a level skill, only the vanilla reduction applies.
            if (LevelSkillService.GetSkill(__instance) == null)
                return false;

            // Clamped to the range 0 to 1, so a negative config value costs nothing, and 0.25 is
            // reported as 25%.
            var fraction = Mathf.Clamp01(ModConfig.DeathXpLossFraction);
            // The message needs both a real loss and a positive fraction. The fallback text is
            // used when no localization is loaded.
            if (LevelProgressionService.ApplyDeathFractionLoss(__instance, fraction) && fraction > 0f)
            {
                var format = Localization.instance != null
                    ? Localization.instance.Localize("$m2_sr_death_loss")
                    : "You lost {0}% of a Level on death.";
                var message = string.Format(format, (fraction * 100f).ToString("0"));
                player.Message(MessageHud.MessageType.TopLeft, message);
            }

            LevelXpHudController.RefreshForLocalPlayer();
            return false;
        }

        private static void LowerVanillaSkills(Skills skills, Player player)
        {
            // Only skills mapped as vanilla lose levels. With a combined factor of 0.25, a level
            // of 40 drops to 30 and its partial progress is discarded.
            var factor = skills.m_DeathLowerFactor * Game.m_skillReductionRate;
            var changed = false;

            foreach (var pair in skills.m_skillData)
            {
                if (pair.Value == null || pair.Value.m_level <= 0f)
                    continue;
                if (!AttributeMappingService.IsVanillaSkill(pair.Key))
                    continue;

                pair.Value.m_level -= pair.Value.m_level * factor;
                pair.Value.m_accumulator = 0f;
                changed = true;
            }

            // The vanilla message appears only when a skill actually dropped and the factor is
            // positive.
            if (changed && factor > 0f)
                player.Message(MessageHud.MessageType.TopLeft, "$msg_skills_lowered");
        }
    }
}
