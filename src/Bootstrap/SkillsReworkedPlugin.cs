/*
 * Bootstraps the mod on load: binds config, registers localization, the level skill, attributes,
 * the HUD, ZDO sync and console commands, and applies Harmony patches last. Setting changes, file
 * reloads and batches all reach one refresh, which invalidates the attribute mapping cache,
 * reapplies attributes to the local player and softly refreshes the skill UI. A static batch flag
 * suppresses that refresh for each single setting, so ApplyConfigBatch runs it once. Language
 * changes re-localize skill names and button labels. OnDestroy detaches the reload handler and
 * removes the patches.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using Jotunn.Managers;
using Jotunn.Utils;
using HarmonyLib;
using SkillsReworked.UI.LevelHud;
using SkillsReworked.Systems.Progression;
using System;
using SkillsReworked.Commands;
using SkillsReworked.Systems.Attributes;
using SkillsReworked.UI.SkillPanel;
using SkillsReworked.UI.Dialogs;

namespace SkillsReworked.Bootstrap
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid, BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("org.bepinex.plugins.groups", BepInDependency.DependencyFlags.SoftDependency)]
    internal class SkillsReworkedPlugin : BaseUnityPlugin
    {
        public const string PluginGUID = "M2Valheim.SkillsReworked";
        public const string PluginName = "SkillsReworked";
        public const string PluginVersion = "2.2.0";

        private static SkillsReworkedPlugin _instance;
        private static bool _configBatch;
        private Harmony _harmony;

        private ConfigFileWatcher _configFileWatcher;

        public static Skills.SkillType LevelSkillType { get; private set; }

        /// <summary>The plug-in's log, for code without a plug-in instance; set first in Awake.</summary>
        public static ManualLogSource Log { get; private set; }

        private void Awake()
        {
            // ApplyConfigBatch is static and reaches the instance refresh through this field;
            // while it is null, the ?. call skips that refresh.
            _instance = this;
            Log = Logger;
            ModConfig.BindAll(Config);
            LocalizationRegistrar.Register();
            Localization.OnLanguageChange += OnLanguageChanged;

            // The returned skill type backs LevelSkillType, which SkillNameLocalization and the
            // public API read.
            LevelSkillType = LevelSkillRegistration.RegisterLevelSkill();
            AttributeRegistry.RegisterAll();
            LevelXpHudController.Register();
            ProgressionZdoSync.Register();

            CommandManager.Instance.AddConsoleCommand(new SetPrestigeCommand());
            CommandManager.Instance.AddConsoleCommand(new ListSkillsCommand());


            CreateConfigWatcher();
            // Each single setting change runs the full attribute refresh unless a batch is in
            // progress.
            Config.SettingChanged += (_, _) => { if (!_configBatch) OnAttributeConfigChanged(); };

            _harmony = PatchBootstrap.ApplyAll(PluginGUID);
        }

        private static void OnLanguageChanged()
        {
            SkillNameLocalization.Refresh();
            AttributeApplyService.ApplyToLocalPlayer();
            SkillUiController.RefreshLocalizedButtons();
            ConfirmationDialogFactory.RefreshButtonLabels();
            SkillUiController.RefreshDialogSoft();
        }
        
        private void CreateConfigWatcher()
        {
            _configFileWatcher = new ConfigFileWatcher(Config);
            _configFileWatcher.OnConfigFileReloaded += OnConfigReloaded;
        }
        
        private void OnConfigReloaded()
        {
            Logger.LogInfo("Config file reloaded, applying new config values...");

            Logger.LogInfo($"Applied config to Level skill: xp multiplier = {ModConfig.XpMultiplier}");

            // A file reload takes the same attribute refresh path as a setting change, then also
            // refreshes the level HUD.
            OnAttributeConfigChanged();
            TryRefreshLevelHud();
        }

        /// <summary>Applies many config values, then refreshes edge/stats once.</summary>
        internal static void ApplyConfigBatch(Action setValues)
        {
            _configBatch = true;
            // The finally clears the flag even if setValues throws, so later single changes still
            // refresh; the exception then propagates and the batch refresh below is skipped.
            try
            {
                setValues();
            }
            finally
            {
                _configBatch = false;
            }

            _instance?.OnAttributeConfigChanged();
        }

        private void OnAttributeConfigChanged()
        {
            AttributeMappingService.InvalidateCache();
            AttributeApplyService.ApplyToLocalPlayer();
            TryRefreshSkillUi();
        }

        /// <summary>
        /// A failure here is logged at debug level and swallowed, so the config change itself still
        /// completes.
        /// </summary>
        private void TryRefreshSkillUi()
        {
            try
            {
                SkillUiController.RefreshDialogSoft();
            }
            catch (Exception ex)
            {
                Logger.LogDebug($"Could not refresh skill UI after config change: {ex}");
            }
        }

        private void TryRefreshLevelHud()
        {
            try
            {
                LevelXpHudController.RefreshForLocalPlayer();
            }
            catch (Exception ex)
            {
                Logger.LogDebug($"Could not refresh level HUD after config change: {ex}");
            }
        }

        private void OnDestroy()
        {
            if (_configFileWatcher != null)
            {
                _configFileWatcher.OnConfigFileReloaded -= OnConfigReloaded;
                _configFileWatcher = null;
            }
            _harmony?.UnpatchSelf();
        }
    }
}
