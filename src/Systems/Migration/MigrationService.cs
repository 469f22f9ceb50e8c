/*
 * Runs the one-time move of a character onto the attribute system at login. Begin decides whether
 * to mark the character migrated silently or to open a dialog, and it sets IsPending while the
 * dialog waits. While IsPending is set, attribute apply and allocation do nothing. Each dialog
 * button either calls Complete, which sets the level, marks the character, reapplies attributes,
 * refreshes the HUD and syncs to the network, or logs out. Conversion results are worked out when
 * the dialog is built and kept by the button actions.
 */
namespace SkillsReworked.Systems.Migration;

using SkillsReworked.Bootstrap;
using SkillsReworked.Integration.SkillManager;
using SkillsReworked.Persistence;
using SkillsReworked.Systems.Attributes;
using SkillsReworked.Systems.Progression;
using SkillsReworked.UI.Dialogs;
using SkillsReworked.UI.LevelHud;
using UnityEngine;

/// <summary>
/// Moves a character onto the attribute system once, asking the player through
/// a dialog when there is progression to convert.
/// </summary>
public static class MigrationService
{
    /// <summary>True while the migration dialog awaits the player's choice.</summary>
    public static bool IsPending { get; private set; }

    /// <summary>
    /// Starts migration for a loaded character. Characters with nothing to convert
    /// are marked migrated silently; the others see a dialog.
    /// Returns true when the caller should continue with ordinary login work.
    /// </summary>
    public static bool Begin(Player player)
    {
        // A repeat call while the dialog is still open does nothing, and tells the caller to hold
        // back the usual login work.
        if (IsPending && MigrationDialog.IsOpen)
        {
            return false;
        }

        // If a dialog closed without a choice, the pending flag is cleared here before the
        // character is checked again.
        IsPending = false;
        Skills skills = player != null ? player.GetSkills() : null;
        if (skills == null)
        {
            return true;
        }

        // Custom skills and the attribute mapping are registered first, so the trained-skill count
        // below sees every managed skill.
        SkillManagerIntegration.TryInjectCustomSkillDefs(skills);
        AttributeMappingService.BuildRegisteredSkills(skills);
        bool migrated = PlayerProgressionStore.IsMigratedToAttributes(player);

        // No active mapping: mark the character migrated and carry on.
        if (!AttributeMappingService.AnyActive)
        {
            if (!migrated)
            {
                PlayerProgressionStore.MarkMigratedToAttributes(player);
            }

            return true;
        }

        int legacyLevel = LevelSkillService.GetLevel(skills);
        bool hasTrainedSkills = MigrationCalculator.GetTrainedSkills(player).Count > 0;

        // An already migrated character is only offered the conversion again when
        // it has no legacy level and no spent points but does have trained skills.
        if (migrated)
        {
            // This handles a migrated character that has no level and no spent points but still
            // has trained skills. Such a character is shown the conversion dialog again.
            bool recoveringSpentPoints = legacyLevel < 1
                                         && SkillsReworked.Systems.Attributes.AttributePointService
                                             .GetSpentPoints(player) == 0
                                         && hasTrainedSkills;
            if (!recoveringSpentPoints)
            {
                return true;
            }
        }
        // A fresh profile converts silently, but only with no legacy level and
        // nothing trained at all.
        else if (legacyLevel < 1 && !hasTrainedSkills)
        {
            PlayerProgressionStore.MarkMigratedToAttributes(player);
            return true;
        }

        // The flag is set before the dialog opens so that attribute apply and allocation already
        // skip this character while the choice is open.
        IsPending = true;
        if (legacyLevel >= 1)
        {
            ShowLegacyDialog(player, legacyLevel);
        }
        else
        {
            ShowConversionDialog(player);
        }

        return false;
    }

    /// <summary>Offers a character with a standing level the move onto attributes
    /// while keeping that level.</summary>
    private static void ShowLegacyDialog(Player player, int level)
    {
        MigrationDialog.Content content = new()
        {
            Intro = Localize("$m2_sr_migration_legacy_intro"),
            Highlight = string.Format(Localize("$m2_sr_migration_level"), level),
            Body = Localize("$m2_sr_migration_legacy_body"),
            Warning = Localize("$m2_sr_migration_warning"),
        };

        System.Collections.Generic.List<MigrationDialog.ButtonSpec> buttons = new()
        {
            new MigrationDialog.ButtonSpec(
                Localize("$m2_sr_migration_legacy_confirm"),
                () => Complete(player, null)),
            LogoutButton(),
        };

        MigrationDialog.Show(content, buttons);
    }

    /// <summary>Builds the conversion choice dialog. With player choice each
    /// method is offered as its own button showing the level it yields; with a
    /// fixed method it is one confirmation showing where the character will end up.</summary>
    private static void ShowConversionDialog(Player player)
    {
        MigrationMode configured = ModConfig.MigrationModeSetting;
        System.Collections.Generic.List<MigrationDialog.ButtonSpec> buttons = new();

        MigrationDialog.Content content = new()
        {
            Body = Localize("$m2_sr_migration_body"),
            Warning = Localize("$m2_sr_migration_warning"),
        };

        if (configured == MigrationMode.PlayerChoice)
        {
            content.Intro = Localize("$m2_sr_migration_choice_intro");
            AddMethodButton(buttons, player, MigrationMode.SkillXp, "$m2_sr_migration_method_xp");
            AddMethodButton(buttons, player, MigrationMode.HighestSkill, "$m2_sr_migration_method_highest");
            AddMethodButton(buttons, player, MigrationMode.BossProgress, "$m2_sr_migration_method_boss");
        }
        else
        {
            // The result is worked out once, here, and the button keeps that value, so the level
            // shown on screen is the level applied.
            MigrationCalculator.Result result = MigrationCalculator.Compute(player, configured);
            content.Intro = Localize("$m2_sr_migration_vanilla_intro");
            content.Highlight = string.Format(Localize("$m2_sr_migration_level"), result.Level);
            content.Note = string.Format(Localize("$m2_sr_migration_method_note"),
                Localize(GetMethodNameToken(configured)));
            buttons.Add(new MigrationDialog.ButtonSpec(
                Localize("$m2_sr_migration_confirm"),
                () => Complete(player, result)));
        }

        buttons.Add(LogoutButton());
        MigrationDialog.Show(content, buttons);
    }

    private static void AddMethodButton(System.Collections.Generic.List<MigrationDialog.ButtonSpec> buttons,
        Player player, MigrationMode mode, string labelToken)
    {
        // Each method is worked out when the dialog is built, and its level goes into the button
        // label through format item {0}.
        MigrationCalculator.Result result = MigrationCalculator.Compute(player, mode);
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

    private static MigrationDialog.ButtonSpec LogoutButton()
    {
        return new MigrationDialog.ButtonSpec(Localize("$m2_sr_migration_logout"), () =>
        {
            // Logging out clears the pending flag without marking the character, so the dialog
            // comes back at the next login.
            MigrationDialog.Close();
            IsPending = false;
            if (Game.instance != null)
            {
                Game.instance.Logout(true, true);
            }
        });
    }

    private static void Complete(Player player, MigrationCalculator.Result? conversion)
    {
        // The dialog closes and the flag clears before the player check, so a stale player still
        // dismisses the dialog but changes nothing.
        MigrationDialog.Close();
        IsPending = false;
        if (player == null || player != Player.m_localPlayer)
        {
            return;
        }

        if (conversion is { } result)
        {
            LevelProgressionService.SetLevel(player.GetSkills(), result.Level, result.Remainder);
        }

        // The character is marked migrated before attributes are applied. Apply runs only because
        // IsPending was cleared above, and it then writes the attribute levels into the mapped
        // skills.
        PlayerProgressionStore.MarkMigratedToAttributes(player);
        AttributeApplyService.Apply(player);
        LevelXpHudController.RefreshForLocalPlayer();
        // The new level is pushed to the ZDO directly, without waiting for a level-change event.
        ProgressionZdoSync.Sync(player);
        player.Message(MessageHud.MessageType.Center, string.Format(Localize("$m2_sr_migration_done"),
            LevelSkillService.GetLevel(player)));
        SkillsReworkedPlugin.Log.LogInfo($"[SkillsReworked] Character migrated to the attribute system at Level {LevelSkillService.GetLevel(player)}.");
    }

    private static string Localize(string token)
    {
        return Localization.instance.Localize(token);
    }
}
