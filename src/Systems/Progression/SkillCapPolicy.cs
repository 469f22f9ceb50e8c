/*
 * Picks the skill level cap from config according to the most advanced boss-defeat unique key the
 * player holds. Keys are checked from the latest boss backwards, so the highest progression wins.
 * The cap is 100 when there is no player or caps are disabled, and every configured value is
 * clamped to between 0 and 100.
 */
using SkillsReworked.Bootstrap;
using UnityEngine;

namespace SkillsReworked.Systems.Progression
{
    public static class SkillCapPolicy
    {
        public static float GetCurrentSkillCap(Player player)
        {
            if (player == null)
                return 100f;

            if (!ModConfig.SkillCapsEnabled)
                return 100f;

            var beforeEikthyrCap = ModConfig.CapBeforeEikthyr;
            var afterEikthyrCap = ModConfig.CapAfterEikthyr;
            var afterElderCap = ModConfig.CapAfterElder;
            var afterBonemassCap = ModConfig.CapAfterBonemass;
            var afterModerCap = ModConfig.CapAfterModer;
            var afterYagluthCap = ModConfig.CapAfterYagluth;
            var afterQueenCap = ModConfig.CapAfterQueen;
            var afterFaderCap = ModConfig.CapAfterFader;

            // The first key found wins. For example, a player with both defeated_eikthyr and
            // defeated_bonemass gets CapAfterBonemass.
            if (player.HaveUniqueKey("defeated_fader")) return ClampCap(afterFaderCap);
            if (player.HaveUniqueKey("defeated_queen")) return ClampCap(afterQueenCap);
            if (player.HaveUniqueKey("defeated_goblinking")) return ClampCap(afterYagluthCap);
            if (player.HaveUniqueKey("defeated_dragon")) return ClampCap(afterModerCap);
            if (player.HaveUniqueKey("defeated_bonemass")) return ClampCap(afterBonemassCap);
            if (player.HaveUniqueKey("defeated_gdking")) return ClampCap(afterElderCap);
            if (player.HaveUniqueKey("defeated_eikthyr")) return ClampCap(afterEikthyrCap);

            return ClampCap(beforeEikthyrCap);
        }

        private static float ClampCap(int cap)
        {
            // For example, a configured 150 becomes 100 and -5 becomes 0.
            return Mathf.Clamp(cap, 0f, 100f);
        }
    }
}
