using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using SkillsReworked.Systems.Rebirth;
using SkillsReworked.Systems.Migration;
using SkillsReworked.Systems.Attributes;

namespace SkillsReworked.Bootstrap
{
    internal static class ModConfig
    {
        // General settings
        private static ConfigEntry<int> attributePointsPerLevelCfg;
        private static ConfigEntry<float> multiplierCfg;

        private static ConfigEntry<float> deathXpLossFractionCfg;
        private static ConfigEntry<float> groupShareRadiusCfg;
        private static ConfigEntry<float> groupShareFactorCfg;

        // Rebirth
        private static ConfigEntry<bool> rebirthCostEnabledCfg;
        private static ConfigEntry<RebirthCostMode> rebirthCostModeCfg;
        private static ConfigEntry<int> rebirthLevelLossCfg;
        private static ConfigEntry<string> rebirthItemNameCfg;
        private static ConfigEntry<int> rebirthItemAmountCfg;

        // Boss progress (shared with other mods)
        private static ConfigEntry<bool> useGlobalBossKeysCfg;

        // Skill caps
        private static ConfigEntry<int> meadowsOptimalLevelCfg;
        private static ConfigEntry<int> blackForestOptimalLevelCfg;
        private static ConfigEntry<int> swampOptimalLevelCfg;
        private static ConfigEntry<int> mountainOptimalLevelCfg;
        private static ConfigEntry<int> plainsOptimalLevelCfg;
        private static ConfigEntry<int> mistlandsOptimalLevelCfg;
        private static ConfigEntry<int> ashlandsOptimalLevelCfg;
        private static ConfigEntry<int> deepNorthOptimalLevelCfg;

        // XP scaling by biome
        private static ConfigEntry<float> xpMinFactorCfg;
        private static ConfigEntry<int> xpMaxOverLevelCfg;
        private static ConfigEntry<float> bossXpMultiplierCfg;
        private static ConfigEntry<bool> bossXpMultiplierFirstKillOnlyCfg;

        private static ConfigEntry<string> levelXpSkillNamesCfg;

        private const string DefaultLevelXpSkills = "Pickaxes,WoodCutting";

        private static ConfigEntry<float> skillUseXpFactorCfg;

        // Prestige
        private static ConfigEntry<bool> prestigeEnabledCfg;
        private static ConfigEntry<int> prestigeRequiredLevelCfg;
        private static ConfigEntry<int> prestigeMilestonePointsCfg;

        // Milestone reward (Level 10, 20, 30, ...)
        private static ConfigEntry<int> milestoneIntervalCfg;
        private static ConfigEntry<int> milestonePointsCfg;

        // Prestige item cost
        private static ConfigEntry<bool> prestigeItemCostEnabledCfg;
        private static ConfigEntry<string> prestigeItemNameCfg;
        private static ConfigEntry<int> prestigeItemAmountCfg;

        private static ConfigEntry<MigrationMode> migrationModeCfg;

        // HUD
        private static ConfigEntry<bool> xpBarEnabledCfg;
        private static ConfigEntry<float> xpBarOffsetXCfg;
        private static ConfigEntry<float> xpBarOffsetYCfg;
        private static ConfigEntry<float> xpBarWidthCfg;
        private static ConfigEntry<float> xpBarHeightCfg;
        public const float DefaultXpBarHeight = 25.0f;

        // Admin
        private static ConfigEntry<bool> adminEditCfg;

        // ----- General settings accessors -----

        public static int AttributePointsPerLevel => attributePointsPerLevelCfg?.Value ?? 1;

        public static int MilestoneInterval => milestoneIntervalCfg?.Value ?? 10;
        public static int MilestonePoints => milestonePointsCfg?.Value ?? 2;

        public static float XpMultiplier => multiplierCfg?.Value ?? 1.0f;
        public static float DeathXpLossFraction => deathXpLossFractionCfg?.Value ?? 0.25f;
        public static float PartyShareRadius => groupShareRadiusCfg?.Value ?? 50.0f;
        public static float PartyShareFactor => groupShareFactorCfg?.Value ?? 0.3f;

        // ----- Rebirth accessors -----

        public static bool RebirthCostEnabled => rebirthCostEnabledCfg?.Value ?? true;
        public static RebirthCostMode RebirthCostModeSetting => rebirthCostModeCfg?.Value ?? RebirthCostMode.Both;
        public static int RebirthLevelLoss => rebirthLevelLossCfg?.Value ?? 2;
        /// <summary>
        /// Unlike most accessors, this has no fallback, so it is null until BindAll runs.
        /// </summary>
        public static string RebirthItemName => rebirthItemNameCfg?.Value;
        public static int RebirthItemAmount => rebirthItemAmountCfg?.Value ?? 999;

        // ----- Boss progress accessors -----

        public static bool UseGlobalBossKeys => useGlobalBossKeysCfg?.Value ?? false;

        // ----- Attributes -----

        private static readonly ConfigEntry<string>[] attributeSkillsCfg = new ConfigEntry<string>[AttributeRegistry.All.Length];
        /// <summary>
        /// Sized from the registry, so adding an attribute id adds a name slot and a skills slot;
        /// the default list must grow with it.
        /// </summary>
        private static readonly ConfigEntry<string>[] attributeNameCfg = new ConfigEntry<string>[AttributeRegistry.All.Length];

        /// <summary>
        /// Must hold one entry per id in AttributeRegistry.All, in id order, because it is indexed
        /// by the id cast to int.
        /// </summary>
        private static readonly string[] DefaultAttributeSkills = new[]
        {
            // Clubs, Axes, Polearms, Spears, WoodCutting, Pickaxes
            "Clubs,Axes,Polearms,Spears,WoodCutting,Pickaxes",

            "Swords,Knives,Bows,Crossbows,Dodge,Sneak",

            // BloodMagic, ElementalMagic, Crafting, Cooking, Farming, Fishing
            "BloodMagic,ElementalMagic,Crafting,Cooking,Farming,Fishing",

            // Unarmed, Blocking, Run, Jump, Swim, Ride
            "Unarmed,Blocking,Run,Jump,Swim,Ride",

            // Extra attributes start empty: hidden, their points are refunded until a list is configured
            "", "", "", "",
        };

        /// <summary>
        /// Throws for an id outside AttributeRegistry.All, and returns null until BindAll has run.
        /// </summary>
        internal static ConfigEntry<string> AttributeSkillsEntry(AttributeId attribute) => attributeSkillsCfg[(int)attribute];

        internal static ConfigEntry<string> LevelXpSkillsEntry => levelXpSkillNamesCfg;

        /// <summary>
        /// The configured skill list of an attribute, or its default.
        /// </summary>
        public static string GetAttributeSkills(AttributeId attribute)
        {
            // Before BindAll the array slot is null, so the default list is used and callers get a
            // usable list at any time.
            return attributeSkillsCfg[(int)attribute]?.Value ?? DefaultAttributeSkills[(int)attribute];
        }

        /// <summary>
        /// The name of an attribute, as configured.
        /// </summary>
        public static string GetAttributeName(AttributeId attribute)
        {
            return attributeNameCfg[(int)attribute]?.Value ?? GetDefaultAttributeName(attribute);
        }

        /// <summary>
        /// Name of an attribute if nothing is configured.
        /// </summary>
        public static string GetDefaultAttributeName(AttributeId attribute)
        {
            // The first four ids use their enum name as the name. Later slots get a numbered
            // label, so id 4 is "Attribute 5".
            return (int)attribute < AttributeRegistry.BuiltInCount ? attribute.ToString() : SlotLabel(attribute);
        }

        /// <summary>
        /// Numbers are one-based: id 0 gives "Attribute 1". The label is also the start of both
        /// config keys of the slot, so changing it renames those keys.
        /// </summary>
        internal static string SlotLabel(AttributeId attribute) => "Attribute " + (int)(attribute + 1);


        // ----- Skill caps -----

        public static int MeadowsOptimalLevel => meadowsOptimalLevelCfg?.Value ?? 15;
        public static int BlackForestOptimalLevel => blackForestOptimalLevelCfg?.Value ?? 25;
        public static int SwampOptimalLevel => swampOptimalLevelCfg?.Value ?? 35;
        public static int MountainOptimalLevel => mountainOptimalLevelCfg?.Value ?? 45;
        public static int PlainsOptimalLevel => plainsOptimalLevelCfg?.Value ?? 55;
        public static int MistlandsOptimalLevel => mistlandsOptimalLevelCfg?.Value ?? 65;
        public static int AshlandsOptimalLevel => ashlandsOptimalLevelCfg?.Value ?? 75;
        public static int DeepNorthOptimalLevel => deepNorthOptimalLevelCfg?.Value ?? 85;

        // ----- XP scaling accessors -----

        public static float XpMinFactor => xpMinFactorCfg?.Value ?? 0.05f;
        public static int XpMaxOverLevel => xpMaxOverLevelCfg?.Value ?? 20;
        public static float BossXpMultiplier => bossXpMultiplierCfg?.Value ?? 5.0f;
        public static bool BossXpMultiplierFirstKillOnly => bossXpMultiplierFirstKillOnlyCfg?.Value ?? true;

        public static string LevelXpSkillNames => levelXpSkillNamesCfg?.Value ?? DefaultLevelXpSkills;

        public static float SkillUseXpFactor => skillUseXpFactorCfg?.Value ?? 0.1f;

        // ----- Prestige accessors -----

        public static bool PrestigeEnabled => prestigeEnabledCfg?.Value ?? true;
        public static int PrestigeRequiredLevel => prestigeRequiredLevelCfg?.Value ?? 100;
        public static int PrestigeMilestonePoints => prestigeMilestonePointsCfg?.Value ?? 4;
        public static bool PrestigeItemCostEnabled => prestigeItemCostEnabledCfg?.Value ?? true;
        /// <summary>
        /// Null before binding, like the rebirth item name.
        /// </summary>
        public static string PrestigeItemName => prestigeItemNameCfg?.Value;
        public static int PrestigeItemAmount => prestigeItemAmountCfg?.Value ?? 1;

        // ----- Migration accessors -----
        public static MigrationMode MigrationModeSetting => migrationModeCfg?.Value ?? MigrationMode.SkillXp;

        // ----- HUD accessors -----

        public static bool XpBarEnabled => xpBarEnabledCfg?.Value ?? true;
        public static float XpBarOffsetX => xpBarOffsetXCfg?.Value ?? -20.0f;
        public static float XpBarOffsetY => xpBarOffsetYCfg?.Value ?? -65.0f;
        public static float XpBarWidth => xpBarWidthCfg?.Value ?? 260.0f;
        public static float XpBarHeight => xpBarHeightCfg?.Value ?? DefaultXpBarHeight;

        public static bool AdminEditEnabled => adminEditCfg?.Value ?? false;

        // ----- Bindings -----

        public static void BindAll(ConfigFile config)
        {
            // Shared ranges; the bounds of an entry are checked when the entry is bound, so
            // changing a range here changes every entry that uses it.
            AcceptableValueRange<float> zeroToTenFloat = new AcceptableValueRange<float>(0.0f, 10.0f);
            AcceptableValueRange<float> zeroToOneFloat = new AcceptableValueRange<float>(0.0f, 1.0f);
            AcceptableValueRange<float> zeroToHundredFloat = new AcceptableValueRange<float>(0.0f, 100.0f);
            AcceptableValueRange<int> zeroToFourInt = new AcceptableValueRange<int>(0, 4);
            AcceptableValueRange<int> zeroToFortyInt = new AcceptableValueRange<int>(0, 40);
            AcceptableValueRange<int> zeroToHundredInt = new AcceptableValueRange<int>(0, 100);
            AcceptableValueRange<int> zeroToNineNineNineInt = new AcceptableValueRange<int>(0, 999);
            AcceptableValueRange<int> oneToHundredInt = new AcceptableValueRange<int>(1, 100);

            // General settings

            attributePointsPerLevelCfg = config.BindConfigInOrder("General", "Attribute points per level", 1, "Attribute points you get per Level. Each point raises one attribute by 1 (max 100 per attribute).", synced: true, acceptableValues: zeroToFourInt);
            // The lowest allowed value is 2, which keeps the interval away from zero or one, where
            // every Level would be a milestone.
            milestoneIntervalCfg = config.BindConfigInOrder("General", "Milestone interval", 10, "Every this many Levels is a milestone that grants the extra points below.", synced: true, acceptableValues: new AcceptableValueRange<int>(2, 100));
            // With the defaults: 100 x 1 + 10 milestones x 2 = 120 points at Level 100. At rank 1
            // each milestone is worth 2 + 4 = 6, giving 100 + 60 = 160.
            milestonePointsCfg = config.BindConfigInOrder("General", "Milestone points", 2, "Extra attribute points per milestone (prestige adds more, see \"5 - Prestige\").\nPoints = Level x points per level + milestones reached x (milestone points + rank x milestone points per rank).\nWith the defaults a first run to Level 100 gives 120 points.", synced: true, acceptableValues: zeroToFortyInt);
            multiplierCfg = config.BindConfigInOrder("General", "XP multiplier", 1.0f, "The multiplier applied to all XP gained for the Level skill.", synced: true, acceptableValues: zeroToTenFloat);

            // Example: level 25 at 12% progress with a 0.25 loss leaves 13% still to take, so the
            // player drops to level 24 with 100 - 13 = 87% progress.
            deathXpLossFractionCfg = config.BindConfigInOrder("General", "Death XP loss", 0.25f, "XP loss of current level progress on death.\nIf the loss is larger than your current progress, your skill level will drop\nand the remaining loss is applied to the skill progress of the level below.\nExample: You are level 25 with 12% progress and the loss is 25%.\nYou will drop to level 24 with 87% progress.\n0 = no loss, 1 = lose 100% of one level worth of progress.", synced: true, acceptableValues: zeroToOneFloat);

            // Rebirth
            rebirthCostEnabledCfg = config.BindConfigInOrder("Rebirth", "Enable Rebirth costs", true, "If true, performing a Rebirth consumes levels and/or items as configured.", synced: true);
            rebirthCostModeCfg = config.BindConfigInOrder("Rebirth", "Rebirth cost mode", RebirthCostMode.Both, "Which costs are applied when performing a Rebirth: None, LevelOnly, ItemOnly, Both.", synced: true);
            rebirthLevelLossCfg = config.BindConfigInOrder("Rebirth", "Levels lost per Rebirth", 2, "How many 'Level' skill levels are lost when performing Rebirth (if mode includes Level).", synced: true, acceptableValues: zeroToHundredInt);
            rebirthItemNameCfg = config.BindConfigInOrder("Rebirth", "Rebirth item name", "Coins", "Prefab name of the item required for Rebirth (e.g. 'Coins', 'TrophyEikthyr').", synced: true);
            rebirthItemAmountCfg = config.BindConfigInOrder("Rebirth", "Rebirth item amount", 999, "How many items are required when performing Rebirth (if mode includes Item).", synced: true, acceptableValues: zeroToNineNineNineInt);

            // Parties: XP sharing bonus for grouped players
            groupShareRadiusCfg = config.BindConfigInOrder("Groups", "GroupShareRadius", 50.0f, "Radius (in meters) around the killer in which party members (Social System party or Groups mod group) receive bonus XP.", synced: true, acceptableValues: zeroToHundredFloat);
            groupShareFactorCfg = config.BindConfigInOrder("Groups", "GroupShareFactor", 0.3f, "Fraction of the killer's XP that nearby party members receive (0.3 = 30%).", synced: true, acceptableValues: zeroToOneFloat);

            // XP scaling by biome
            AcceptableValueRange<int> levelRange = new AcceptableValueRange<int>(1, 100);
            // All biome levels share the range 1 to 100, but nothing here makes the biomes rise in
            // order.
            meadowsOptimalLevelCfg = config.BindConfigInOrder("XP Scaling", "Meadows optimal level", 15, "Optimal level for combat in the Meadows.\nAt or below this level: full XP, above this level: reduced XP.", synced: true, acceptableValues: levelRange);
            blackForestOptimalLevelCfg = config.BindConfigInOrder("XP Scaling", "BlackForest optimal level", 25, "Optimal level for combat in the Black Forest.", synced: true, acceptableValues: levelRange);
            swampOptimalLevelCfg = config.BindConfigInOrder("XP Scaling", "Swamp optimal level", 35, "Optimal level for combat in the Swamp.", synced: true, acceptableValues: levelRange);
            mountainOptimalLevelCfg = config.BindConfigInOrder("XP Scaling", "Mountain optimal level", 45, "Optimal level for combat in the Mountains.", synced: true, acceptableValues: levelRange);
            plainsOptimalLevelCfg = config.BindConfigInOrder("XP Scaling", "Plains optimal level", 55, "Optimal level for combat in the Plains.", synced: true, acceptableValues: levelRange);
            mistlandsOptimalLevelCfg = config.BindConfigInOrder("XP Scaling", "Mistlands optimal level", 65, "Optimal level for combat in the Mistlands.", synced: true, acceptableValues: levelRange);
            ashlandsOptimalLevelCfg = config.BindConfigInOrder("XP Scaling", "AshLands optimal level", 75, "Optimal level for combat in the Ashlands.", synced: true, acceptableValues: levelRange);
            deepNorthOptimalLevelCfg = config.BindConfigInOrder("XP Scaling", "DeepNorth optimal level", 85, "Optimal level for combat in the Deep North.", synced: true, acceptableValues: levelRange);

            // General XP scaling
            xpMinFactorCfg = config.BindConfigInOrder("XP Scaling", "XP minimum factor", 0.05f, "Minimum XP factor for heavily overleveled biomes.\nExample: 0.05 = you always get at least 5% of the XP,\nno matter how far above the biome's optimal level you are.", synced: true, acceptableValues: new AcceptableValueRange<float>(0.01f, 1.0f));
            // With the default 20, full XP applies at the optimal level and the minimum factor is
            // reached 20 levels above it.
            xpMaxOverLevelCfg = config.BindConfigInOrder("XP Scaling", "XP levels above optimal until minimum", 20, "How many levels above the biome's optimal level are needed\nuntil the XP factor is reduced to xpMinFactor.\nExample: 30 = at +30 levels or more you only get xpMinFactor.", synced: true, acceptableValues: new AcceptableValueRange<int>(1, 100));
            bossXpMultiplierCfg = config.BindConfigInOrder("XP Scaling", "Boss XP multiplier", 5.0f, "Multiplier applied to XP gained from boss kills.\nExample: 5 = bosses give 5x as much XP as normal, 1 = no bonus.\nBy default this only applies to your first victory over each boss\n(see \"Boss XP multiplier: first kill only\").", synced: true, acceptableValues: new AcceptableValueRange<float>(1.0f, 10.0f));
            bossXpMultiplierFirstKillOnlyCfg = config.BindConfigInOrder("XP Scaling", "Boss XP multiplier: first kill only", true, "If enabled, the boss XP multiplier only applies the first time a given\nplayer personally gets XP credit for a specific boss (e.g. Eikthyr).\nRepeat kills of the same boss (farming, other characters' worlds, etc.)\ngive normal, non-multiplied XP. Tracked per player via a unique key,\nindependent of the world's global boss-defeated flags.", synced: true);

            levelXpSkillNamesCfg = config.BindConfigInOrder("XP Scaling", "Skills granting Level XP on use", DefaultLevelXpSkills, "Comma-separated list of skills whose use grants Level XP (skills themselves never level through use).\nLets non-fighters keep up, e.g. the party member who mines and chops wood.\nExample: Pickaxes,WoodCutting,Farming\nLeave empty to disable.", synced: true);

            // With the default 0.1, a pickaxe hit worth 1 gives 0.1 Level XP, and a Greydwarf
            // worth 9 gives 0.9.
            skillUseXpFactorCfg = config.BindConfigInOrder("XP Scaling", "Skill use XP factor", 0.1f, "Multiplier applied to the vanilla skill gain of the skills listed above before it is added as Level XP.\nFor scale: one pickaxe or axe hit is worth 1 before this factor, killing a Greydwarf about 9.", synced: true, acceptableValues: zeroToTenFloat);

            // Prestige
            prestigeEnabledCfg = config.BindConfigInOrder("Prestige", "Enable Prestige", true, "Enables the prestige system. Prestige allows you to reset your Level\nafter reaching a certain value and gain additional permanent attribute points.", synced: true);
            prestigeRequiredLevelCfg = config.BindConfigInOrder("Prestige", "Required Level for Prestige", 100, "Minimum Level skill required in order to prestige.", synced: true, acceptableValues: oneToHundredInt);
            prestigeMilestonePointsCfg = config.BindConfigInOrder("Prestige", "Milestone points per prestige rank", 4, "Every prestige rank makes each milestone (see \"1 - General\") worth this many more points.\nPoints at Level 100 with the defaults: rank 0 = 120, rank 1 = 160, rank 2 = 200, rank 3 = 240,\nrank 4 = 280, rank 5 = 320, rank 6 = 360, rank 7 = 400.\nPrestige is possible until Level 100 gives every point the attributes can take (100 per attribute\nwith skills, 400 with the default four), so the maximum rank follows from these settings:\nrank 7 with the defaults, more ranks with a smaller value here or with more attributes.\n0 = prestige grants no points, it only resets the Level and raises the rank; ranks are then unlimited.", synced: true, acceptableValues: new AcceptableValueRange<int>(0, 40));

            prestigeItemCostEnabledCfg = config.BindConfigInOrder("Prestige", "Enable Prestige item cost", true, "If true, performing Prestige consumes items configured below.", synced: true);
            prestigeItemNameCfg = config.BindConfigInOrder("Prestige", "Prestige item name", "TrophyFader", "Prefab name of the item required for Prestige (e.g. 'Coins', 'TrophyEikthyr').", synced: true);
            prestigeItemAmountCfg = config.BindConfigInOrder("Prestige", "Prestige item amount", 1, "How many items are required when performing Prestige if item cost is enabled.", synced: true, acceptableValues: zeroToNineNineNineInt);

            // Boss progress (default: per-player unique keys, so other mods (TalentTree) grant bonus
            // talent points equal to each player's own progress instead of one shared global level)
            useGlobalBossKeysCfg = config.BindConfigInOrder("Boss Progress", "Use global boss keys", false, "How defeated bosses are counted for other mods (e.g. bonus talent points per boss in TalentTree).\nIf true, the world-wide global boss keys count (shared by every player on the server,\nincluding players who join later or were not nearby for the kill) instead of the per-player\nunique keys (only granted to players who were in range when the boss died).", synced: true);

            // The section number in this text refers to the old numbered layout of the file.
            migrationModeCfg = config.BindConfigInOrder("Character Migration", "Skill conversion", MigrationMode.SkillXp, "How a character that was played without SkillsReworked gets its starting Level. Its skills are\nreset to 0 in exchange — the player has to confirm this once, when the character first joins.\nSkillXp: the average XP of all trained skills (level 1+), as the Level that much XP reaches.\nHighestSkill: the level of the highest skill (generous).\nBossProgress: the optimal Level (section 5) of the biome of the latest boss defeated.\nPlayerChoice: the player picks one of the three.\nCharacters from SkillsReworked 1.x keep their Level; only their points and skills are reset.", synced: true);

            // Attributes
            foreach (AttributeId attribute in AttributeRegistry.All)
            {
                string label = SlotLabel(attribute);
                // Long help text is added only to the Strength entry, so the shared explanation
                // appears once in the file and not eight times.
                attributeNameCfg[(int)attribute] = config.BindConfigInOrder("Attributes", label + " - Name", GetDefaultAttributeName(attribute), "Name of " + label.ToLowerInvariant() + ". The default (\"" + GetDefaultAttributeName(attribute) + "\") is shown translated into the game language;\nany other name is shown as written." + (attribute == AttributeId.Strength ? "\nUp to eight attributes, each with a name and a list of skills whose level equals the attribute's level.\nAn attribute with an empty list is hidden and its points are refunded; with every list empty only\nLevel and Prestige remain. Skills not listed anywhere level through use like in vanilla.\nPoints belong to the attribute, not to its name: renaming keeps everyone's points. Moving skills to\nanother attribute does not move points (players can respec with Rebirth)." : string.Empty), synced: true);
                // Each attribute's name and skills are bound next to each other in id order, which
                // sets their order in the section.
                attributeSkillsCfg[(int)attribute] = config.BindConfigInOrder("Attributes", label + " - Skills", DefaultAttributeSkills[(int)attribute], "Comma-separated skills of " + label.ToLowerInvariant() + ". Empty = switched off." + (attribute == AttributeId.Strength ? "\nEntries: the English skill name (Swords), the name a skill mod registers its skill with (Building),\na numeric ID (1234567) or \"Name (ID)\" — then only the ID counts. Names are the same in every game\nlanguage; translated names are not recognized. Type sr_skills in the console (F5)\nfor the exact text of every skill. Unrecognized entries are named in the log and in the admin view.\nEasiest: switch on \"Edit attribute assignment\" (section Admin) and assign in the skills window.\nThe first skill gives the attribute its icon. A skill listed under several attributes counts for the first.\nMoving a skill into a list replaces its vanilla level with the attribute's level; taking it out of the\nlists keeps its current level." : string.Empty), synced: true);
            }

            // HUD
            xpBarEnabledCfg = config.BindConfigInOrder("HUD", "Show XP bar", true, "If true, the Level XP bar is shown on the HUD.", synced: false);
            xpBarOffsetXCfg = config.BindConfigInOrder("HUD", "XP bar offset X", -20.0f, "Horizontal position of the XP bar, relative to the health bar.\nNegative = left, positive = right.", synced: false, acceptableValues: new AcceptableValueRange<float>(-2000.0f, 2000.0f));
            xpBarOffsetYCfg = config.BindConfigInOrder("HUD", "XP bar offset Y", -65.0f, "Vertical position of the XP bar, relative to the health bar.\nNegative = down, positive = up.", synced: false, acceptableValues: new AcceptableValueRange<float>(-2000.0f, 2000.0f));
            xpBarWidthCfg = config.BindConfigInOrder("HUD", "XP bar width", 260.0f, "Width of the XP bar fill area.", synced: false, acceptableValues: new AcceptableValueRange<float>(50.0f, 1500.0f));
            xpBarHeightCfg = config.BindConfigInOrder("HUD", "XP bar height", DefaultXpBarHeight, "Height of the XP bar fill area. The label text scales with the height.", synced: false, acceptableValues: new AcceptableValueRange<float>(5.0f, 100.0f));

            // Admin
            adminEditCfg = config.BindConfigInOrder("Admin", "Edit attribute assignment", false, "If true, the skills window lets you assign skills to attributes by drag and drop and switch Level XP —\nonly while devcommands and debugmode are on. Attribute names stay in this file. Saving needs server admin rights;\nthe server stores the change and sends it to every player.", synced: false);

            // Runs after every entry is bound, because the move looks through the bound entries to
            // find their current sections; an entry bound after this call would not pick up its
            // old value.
            MoveSettingsFrom20(config);
        }

        // Maps the current settings to the section and key names of earlier versions,
        // so values saved there are carried over.
        private static void MoveSettingsFrom20(ConfigFile config)
        {
            // Both sides of each pair carry ordering prefixes in the file, and the two prefix
            // numbers differ between versions, as in "8 - 9" and "9 - 8". The lookup key is the
            // plain name without a prefix.
            Dictionary<string, string> oldSections = new Dictionary<string, string>
            {
                { "General", "1 - 1 - General" },
                { "Rebirth", "2 - 2 - Rebirth" },
                { "Groups", "3 - 3 - Groups" },
                { "XP Scaling", "5 - 5 - XP Scaling" },
                { "Prestige", "6 - 6 - Prestige" },
                { "Boss Progress", "7 - 7 - Boss Progress" },
                { "Character Migration", "8 - 9 - Character Migration" },
                { "HUD", "9 - 8 - HUD" }
            };
            Dictionary<string, string> oldSectionsInBetween = new Dictionary<string, string>
            {
                { "HUD", "8 - 8 - HUD" }
            };

            List<KeyValuePair<ConfigDefinition, ConfigEntryBase>> moved = new List<KeyValuePair<ConfigDefinition, ConfigEntryBase>>();

            // The in-between map runs as a second pass, so HUD gets one mapping for each of its
            // two earlier section names. Both end up in the moved list and in the names passed on,
            // so either old layout is found.
            foreach (Dictionary<string, string> oldNames in new[] { oldSections, oldSectionsInBetween })
            {
                foreach (KeyValuePair<ConfigDefinition, ConfigEntryBase> entry in config)
                {
                    string section = entry.Key.Section;
                    // Strips a leading "N - " ordering prefix, if there is one, so a section is
                    // looked up by its plain name. With no separator the whole name is the key: "4
                    // - HUD" gives "HUD", and "HUD" stays "HUD".
                    int separator = section.IndexOf(" - ", StringComparison.Ordinal);
                    // Skips past the three characters of " - " itself; only the first separator
                    // counts, so "1 - 1 - General" would give "1 - General".
                    string plain = separator >= 0 ? section.Substring(separator + 3) : section;
                    if (oldNames.TryGetValue(plain, out string previous))
                    {
                        // Pairs the old section name with the unchanged key and the current entry,
                        // so a value stored under the old name lands on the entry that is bound
                        // now. Keys that are not also in the current section are not carried over
                        // this way.
                        moved.Add(new KeyValuePair<ConfigDefinition, ConfigEntryBase>(new ConfigDefinition(previous, entry.Key.Key), entry.Value));
                    }
                }
            }

            // Settings that were kept in other sections before
            moved.Add(new KeyValuePair<ConfigDefinition, ConfigEntryBase>(new ConfigDefinition("4 - 4 - Skill Caps", "Use global boss keys"), useGlobalBossKeysCfg));
            // The old per-attribute keys cover only the first four slots, in the order of the
            // attribute ids; the extra slots had no earlier key and keep their defaults.
            string[] attributeSkillKeys = new[] { "Strength skills", "Dexterity skills", "Intelligence skills", "Endurance skills" };
            for (int attributeIndex = 0; attributeIndex < attributeSkillKeys.Length; attributeIndex++)
            {
                // Indexes the array by position, which relies on the first four ids being 0 to 3
                // in this order.
                moved.Add(new KeyValuePair<ConfigDefinition, ConfigEntryBase>(new ConfigDefinition("4 - 4 - Attributes", attributeSkillKeys[attributeIndex]), attributeSkillsCfg[attributeIndex]));
            }

            // Every old section name is listed, including sections with no entry mapped above, so
            // that ConfigMigration gets the full set of old category names.
            IEnumerable<string> oldCategoryNames = oldSections.Values.Concat(oldSectionsInBetween.Values)
                .Concat(new[] { "4 - 4 - Attributes", "4 - 4 - Skill Caps", "7 - 7 - Skill Categories" });

            ConfigMigration.Apply(config, moved, oldCategoryNames);
        }
    }
}
