using System.Collections.Generic;
using Jotunn;
using SkillsReworked.Bootstrap;
using SkillsReworked.Persistence;
using SkillsReworked.Systems.Attributes;
using SkillsReworked.Integration.SkillManager;
using SkillsReworked.Systems.Progression;
using SkillsReworked.UI.Dialogs;
using SkillsReworked.UI.LevelHud;
using UnityEngine;

namespace SkillsReworked.Systems.Migration
{
    /// <summary>
    /// Blocking migration gate for characters that predate the attribute-point
    /// system. The dialog stays open until a choice is made: a character that
    /// already has a level keeps it, any other one is converted right there.
    /// </summary>
    public static class MigrationService
    {
        public static bool IsPending { get; private set; }

        /// <summary>
        /// Starts the gate. Returns true when nothing is required; false while
        /// the player still has to make a choice.
        /// </summary>
        public static bool Begin(Player player)
        {
            // While the dialog is already showing, a second call does not open another one.
            if (IsPending && MigrationDialog.IsOpen)
                return false;

            // Cleared first so every early return below leaves the gate closed.
            IsPending = false;

            Skills skills = player != null ? player.GetSkills() : null;
            if (skills == null)
                return true;

            // Custom skills are injected and mapped before any check, because the active and
            // trained-skill tests depend on that mapping.
            SkillManagerIntegration.TryInjectCustomSkillDefs(skills);
            AttributeMappingService.BuildRegisteredSkills(skills);

            bool alreadyConverted = PlayerProgressionStore.IsMigratedToAttributes(player);
            if (!AttributeMappingService.AnyActive)
            {
                // No mapped skill is active, so there is nothing to convert.
                if (!alreadyConverted)
                    PlayerProgressionStore.MarkMigratedToAttributes(player);
                return true;
            }

            int level = LevelSkillService.GetLevel(skills);
            bool hasTrainedSkills = MigrationCalculator.GetTrainedSkills(player).Count > 0;
            if (alreadyConverted)
            {
                // A converted character without a level, without spent points
                // but with trained skills is shown the gate again.
                bool forgotten = level < 1 && AttributePointService.GetSpentPoints(player) == 0 && hasTrainedSkills;
                if (!forgotten) return true;
            }
            else if (level < 1 && !hasTrainedSkills)
            {
                // A character that never trained anything has nothing to convert.
                PlayerProgressionStore.MarkMigratedToAttributes(player);
                return true;
            }

            // Set before the dialog opens so allocation and apply stay blocked until Complete or
            // logout clears it.
            IsPending = true;

            // An existing level is kept as is; only characters without one get a conversion
            // choice.
            if (level >= 1)
                ShowLegacyDialog(player, level);
            else
                ShowConversionDialog(player);

            return false;
        }

        private static void ShowLegacyDialog(Player player, int level)
        {
            var content = new MigrationDialog.Content
            {
                Intro = Localize("$m2_sr_migration_legacy_intro"),
                Highlight = string.Format(Localize("$m2_sr_migration_level"), level),
                Body = Localize("$m2_sr_migration_legacy_body"),
                Warning = Localize("$m2_sr_migration_warning")
            };

            var buttons = new List<MigrationDialog.ButtonSpec>
            {
                new(Localize("$m2_sr_migration_legacy_confirm"), () => Complete(player, null)),
                LogoutButton()
            };

            MigrationDialog.Show(content, buttons);
        }

        private static void ShowConversionDialog(Player player)
        {
            MigrationMode mode = ModConfig.MigrationModeSetting;
            var buttons = new List<MigrationDialog.ButtonSpec>();
            var content = new MigrationDialog.Content
            {
                Body = Localize("$m2_sr_migration_body"),
                Warning = Localize("$m2_sr_migration_warning")
            };

            if (mode == MigrationMode.PlayerChoice)
            {
                content.Intro = Localize("$m2_sr_migration_choice_intro");
                AddMethodButton(buttons, player, MigrationMode.SkillXp, "$m2_sr_migration_method_xp");
                AddMethodButton(buttons, player, MigrationMode.HighestSkill, "$m2_sr_migration_method_highest");
                AddMethodButton(buttons, player, MigrationMode.BossProgress, "$m2_sr_migration_method_boss");
            }
            else
            {
                // The result is computed once when the dialog opens and captured by the button, so
                // the shown level is the one applied.
                var result = MigrationCalculator.Compute(player, mode);
                content.Intro = Localize("$m2_sr_migration_vanilla_intro");
                content.Highlight = string.Format(Localize("$m2_sr_migration_level"), result.Level);
                content.Note = string.Format(Localize("$m2_sr_migration_method_note"), Localize(GetMethodNameToken(mode)));
                buttons.Add(new MigrationDialog.ButtonSpec(
                    Localize("$m2_sr_migration_confirm"),
                    () => Complete(player, result)));
            }

            buttons.Add(LogoutButton());
            MigrationDialog.Show(content, buttons);
        }

        private static void AddMethodButton(List<MigrationDialog.ButtonSpec> buttons, Player player, MigrationMode mode, string labelToken)
        {
            // Computed per mode, since each method yields its own level.
            var result = MigrationCalculator.Compute(player, mode);
            buttons.Add(new MigrationDialog.ButtonSpec(
                string.Format(Localize(labelToken), result.Level),
                () => Complete(player, result)));
        }

        private static string GetMethodNameToken(MigrationMode mode)
        {
            switch (mode)
            {
                case MigrationMode.HighestSkill:
                    return "$m2_sr_migration_name_highest";
                case MigrationMode.BossProgress:
                    return "$m2_sr_migration_name_boss";
                default:
                    return "$m2_sr_migration_name_xp";
            }
        }

        /// <summary>
        /// Logging out leaves the blocking dialog without a choice. The dialog
        /// is closed first.
        /// </summary>
        private static MigrationDialog.ButtonSpec LogoutButton()
        {
            // Clearing the pending flag before logout keeps a stale gate from blocking the next
            // Begin.
            return new MigrationDialog.ButtonSpec(Localize("$m2_sr_migration_logout"), () =>
            {
                MigrationDialog.Close();
                IsPending = false;
                if (Game.instance != null)
                    Game.instance.Logout(true, true);
            });
        }

        private static void Complete(Player player, MigrationCalculator.Result? conversion)
        {
            // The dialog closes and the flag clears even when the player is no longer the local
            // one, so the gate cannot stay stuck.
            MigrationDialog.Close();
            IsPending = false;

            if (player == null || player != Player.m_localPlayer)
                return;

            // A null conversion, from the legacy dialog, keeps the current level untouched.
            if (conversion.HasValue)
                LevelProgressionService.SetLevel(player.GetSkills(), conversion.Value.Level, conversion.Value.Remainder);

            // The character is marked first so apply runs on the migrated state; apply, HUD
            // refresh and sync then follow in that order.
            PlayerProgressionStore.MarkMigratedToAttributes(player);
            AttributeApplyService.Apply(player);
            LevelXpHudController.RefreshForLocalPlayer();
            Progression.ProgressionZdoSync.Sync(player);

            string done = string.Format(Localize("$m2_sr_migration_done"),
                LevelSkillService.GetLevel(player));
            player.Message(MessageHud.MessageType.Center, done);
            Jotunn.Logger.LogInfo($"[SkillsReworked] Character migrated to the attribute system at Level {LevelSkillService.GetLevel(player)}.");
        }

        private static string Localize(string token) => Localization.instance.Localize(token);
    }
}
