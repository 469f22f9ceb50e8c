using SkillsReworked.Api;
using SkillsReworked.Persistence;
using UnityEngine;

namespace SkillsReworked.Systems.Progression
{
    public static class ProgressionZdoSync
    {
        private static readonly int LevelHash = "SkillsReworked_Level".GetStableHashCode();
        private static readonly int PrestigeHash = "SkillsReworked_Prestige".GetStableHashCode();

        /// <summary>
        /// Call once; each call adds the handlers again and causes duplicate syncs.
        /// </summary>
        public static void Register()
        {
            LevelProgressionService.OnLevelChanged += SyncLocalPlayer;
            PlayerProgressionStore.OnPrestigeChanged += Sync;
        }

        public static void SyncLocalPlayer() => Sync(Player.m_localPlayer);

        /// <summary>
        /// Only the owner of the local player's ZDO writes, so other clients can read this level
        /// without changing it.
        /// </summary>
        public static void Sync(Player player)
        {
            if (player == null || player != Player.m_localPlayer ||
                player.m_nview == null)
            {
                return;
            }

            ZDO zdo = player.m_nview.GetZDO();
            if (zdo == null || !zdo.IsOwner())
            {
                return;
            }

            zdo.Set(LevelHash, SkillsReworkedApi.GetLevel(player), false);

            int prestige = SkillsReworkedApi.GetPrestigeLevel(player);
            // Prestige is written only when it is set, or when a nonzero stored value needs
            // clearing to 0, which avoids needless ZDO writes.
            if (prestige > 0)
            {
                zdo.Set(PrestigeHash, prestige, false);
            }
            else if (zdo.GetInt(PrestigeHash, out int existing) && existing != 0)
            {
                zdo.Set(PrestigeHash, 0, false);
            }
        }
    }
}
