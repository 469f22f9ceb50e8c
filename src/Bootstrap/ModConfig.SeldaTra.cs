/*
 * Holds every tunable option of the add-on as BepInEx config entries and exposes each one through
 * a static read-only property. Until BindAll runs, the entry fields are null and each property
 * returns a literal fallback instead. For most settings that fallback equals the default passed to
 * Bind, but the two item-name properties return null. BindAll creates all entries through
 * OrderedConfig one after another and builds the per-attribute name and skill entries in a loop
 * over the attribute registry. Only then does it call MoveSettingsFrom20, which needs every entry
 * to exist so it can pair values stored under numbered section names with the current entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using SeldaTra.Config;
using SkillsReworked.Systems.Attributes;
using SkillsReworked.Systems.Migration;
using SkillsReworked.Systems.Rebirth;
using SkillsReworked.Systems.XpBar;

namespace SkillsReworked.Bootstrap;

/// <summary>
/// All config fields, bindings and property accessors.
/// Keep this file the single source of truth for every tunable option.
/// </summary>
internal static class ModConfig {
    // ---------------- General ----------------
    private static ConfigEntry<int>? attributePointsPerLevelCfg;
    /// <summary>
    /// Bound with the 0 to 10 range; the fallback of 1 leaves XP unscaled.
    /// </summary>
    private static ConfigEntry<float>? multiplierCfg;       // "XP multiplier"
    /// <summary>
    /// Fraction of one level's worth of progress lost on death, held between 0 and 1 by the share
    /// range.
    /// </summary>
    private static ConfigEntry<float>? deathXpLossFractionCfg;
    /// <summary>
    /// One entry per registered attribute, indexed by the attribute's integer value. Elements stay
    /// null until the loop in BindAll fills them, and the getters below rely on that null for their
    /// fallback.
    /// </summary>
    private static readonly ConfigEntry<string>[] attributeSkillsCfg = new ConfigEntry<string>[AttributeRegistry.All.Length];
    private static readonly ConfigEntry<string>[] attributeNameCfg = new ConfigEntry<string>[AttributeRegistry.All.Length];
    /// <summary>
    /// Default skill lists by attribute index. The first four slots carry lists and the other four
    /// are empty, which switches those attributes off. The getters index this eight-element array
    /// with the same value as the entry arrays, so an attribute index of eight or more would be out
    /// of range here.
    /// </summary>
    private static readonly string[] DefaultAttributeSkills = new[] {
        "Swords,Knives,Clubs,Axes,Polearms,Spears,Unarmed,Blocking,WoodCutting,Pickaxes",
        "Bows,Crossbows,Sneak",
        "BloodMagic,ElementalMagic,Crafting,Cooking,Farming,Fishing",
        "Run,Dodge,Jump,Swim,Ride", "", "", "", ""
    };

    /// <summary>
    /// Falls back to one point per Level, the same value as the bound default.
    /// </summary>
    public static int AttributePointsPerLevel => attributePointsPerLevelCfg?.Value ?? 1;
    public static float XpMultiplier => multiplierCfg?.Value ?? 1f;
    public static float DeathXpLossFraction => deathXpLossFractionCfg?.Value ?? 0.25f;
    /// <summary>
    /// Returns the raw entry, which is null for a slot that has not been bound yet.
    /// </summary>
    internal static ConfigEntry<string> AttributeSkillsEntry(AttributeId attribute) => attributeSkillsCfg[(int)attribute];
    /// <summary>
    /// Before binding, the element is null and the default list for that index is returned; for
    /// example, index 1 gives "Bows,Crossbows,Sneak".
    /// </summary>
    public static string GetAttributeSkills(AttributeId attribute) => attributeSkillsCfg[(int)attribute]?.Value ?? DefaultAttributeSkills[(int)attribute];
    /// <summary>
    /// Same fallback pattern: before binding, the default name for the index is returned.
    /// </summary>
    public static string GetAttributeName(AttributeId attribute) => attributeNameCfg[(int)attribute]?.Value ?? GetDefaultAttributeName(attribute);
    /// <summary>The default names are shown translated into the game language; a
    /// configured name differing from the default string is shown as it is.</summary>
    public static string GetDefaultAttributeName(AttributeId attribute) => (int)attribute < 4 ? attribute.ToString() : SlotLabel(attribute);
    /// <summary>
    /// Turns the zero-based index into a one-based label (index 0 gives "Attribute 1"). BindAll
    /// also uses the label as the key prefix of both per-attribute entries.
    /// </summary>
    internal static string SlotLabel(AttributeId attribute) => "Attribute " + ((int)attribute + 1).ToString();

    // ---------------- Rebirth ----------------
    private static ConfigEntry<float>? groupShareRadiusCfg;
    /// <summary>
    /// Fraction of the killer's XP that goes to nearby party members, bound to 0 to 1.
    /// </summary>
    private static ConfigEntry<float>? groupShareFactorCfg;
    private static ConfigEntry<bool>? rebirthCostEnabledCfg;
    private static ConfigEntry<RebirthCostMode>? rebirthCostModeCfg;
    private static ConfigEntry<int>? rebirthLevelLossCfg;
    private static ConfigEntry<string>? rebirthItemNameCfg;
    private static ConfigEntry<int>? rebirthItemAmountCfg;

    public static float PartyShareRadius => groupShareRadiusCfg?.Value ?? 50f;
    public static float PartyShareFactor => groupShareFactorCfg?.Value ?? 0.3f;
    /// <summary>
    /// Rebirth fallbacks: costs on, both levels and items charged, 2 levels lost and 999 items
    /// required.
    /// </summary>
    public static bool RebirthCostEnabled => rebirthCostEnabledCfg?.Value ?? true;
    public static RebirthCostMode RebirthCostModeSetting => rebirthCostModeCfg?.Value ?? RebirthCostMode.Both;
    public static int RebirthLevelLoss => rebirthLevelLossCfg?.Value ?? 2;
    /// <summary>
    /// Has no literal fallback, so it is null until BindAll binds the entry with "Coins".
    /// </summary>
    public static string? RebirthItemName => rebirthItemNameCfg?.Value;
    public static int RebirthItemAmount => rebirthItemAmountCfg?.Value ?? 999;
    // ---------------- Boss Progress ----------------
    private static ConfigEntry<bool>? useGlobalBossKeysCfg;

    /// <summary>
    /// False by default, so per-player unique keys are counted rather than the world-wide ones.
    /// </summary>
    public static bool UseGlobalBossKeys => useGlobalBossKeysCfg?.Value ?? false;


    // ---------------- XP Scaling ----------------
    private static ConfigEntry<int>? meadowsOptimalLevelCfg;
    private static ConfigEntry<int>? blackForestOptimalLevelCfg;
    private static ConfigEntry<int>? swampOptimalLevelCfg;
    private static ConfigEntry<int>? mountainOptimalLevelCfg;
    private static ConfigEntry<int>? plainsOptimalLevelCfg;
    private static ConfigEntry<int>? mistlandsOptimalLevelCfg;
    private static ConfigEntry<int>? ashlandsOptimalLevelCfg;
    private static ConfigEntry<int>? deepNorthOptimalLevelCfg;
    /// <summary>
    /// Lower limit of the XP factor for players far above a biome's optimal level. The bound range
    /// keeps it at 0.01 or more.
    /// </summary>
    private static ConfigEntry<float>? xpMinFactorCfg;
    /// <summary>
    /// Levels above optimal at which the factor reaches its minimum; the range starts at 1, so zero
    /// cannot be configured.
    /// </summary>
    private static ConfigEntry<int>? xpMaxOverLevelCfg;
    private static ConfigEntry<float>? bossXpMultiplierCfg;
    private static ConfigEntry<bool>? bossXpMultiplierFirstKillOnlyCfg;
    /// <summary>Skills whose use grants Level XP (the skills themselves never level through use).</summary>
    private static ConfigEntry<string>? levelXpSkillNamesCfg;
    /// <summary>
    /// Shared by the fallback property and the bound default, so the two always agree.
    /// </summary>
    private const string DefaultLevelXpSkills = "Pickaxes,WoodCutting";
    private static ConfigEntry<float>? skillUseXpFactorCfg;

    public static int MeadowsOptimalLevel => meadowsOptimalLevelCfg?.Value ?? 15;
    public static int BlackForestOptimalLevel => blackForestOptimalLevelCfg?.Value ?? 25;
    public static int SwampOptimalLevel => swampOptimalLevelCfg?.Value ?? 35;
    public static int MountainOptimalLevel => mountainOptimalLevelCfg?.Value ?? 45;
    public static int PlainsOptimalLevel => plainsOptimalLevelCfg?.Value ?? 55;
    public static int MistlandsOptimalLevel => mistlandsOptimalLevelCfg?.Value ?? 65;
    public static int AshlandsOptimalLevel => ashlandsOptimalLevelCfg?.Value ?? 75;
    public static int DeepNorthOptimalLevel => deepNorthOptimalLevelCfg?.Value ?? 85;
    public static float XpMinFactor => xpMinFactorCfg?.Value ?? 0.05f;
    public static int XpMaxOverLevel => xpMaxOverLevelCfg?.Value ?? 20;
    /// <summary>
    /// Default boss bonus is 5x. By default it applies only to a player's first credited kill of
    /// each boss.
    /// </summary>
    public static float BossXpMultiplier => bossXpMultiplierCfg?.Value ?? 5f;
    public static bool BossXpMultiplierFirstKillOnly => bossXpMultiplierFirstKillOnlyCfg?.Value ?? true;
    public static string LevelXpSkillNames => levelXpSkillNamesCfg?.Value ?? DefaultLevelXpSkills;
    /// <summary>
    /// Returns the field as it is, which is null until BindAll has bound it.
    /// </summary>
    internal static ConfigEntry<string> LevelXpSkillsEntry => levelXpSkillNamesCfg!;
    /// <summary>
    /// Scales the vanilla gain of the listed skills before it counts as Level XP. With 0.1, one
    /// pickaxe hit worth 1 adds 0.1 Level XP, and a Greydwarf kill worth about 9 adds about 0.9.
    /// </summary>
    public static float SkillUseXpFactor => skillUseXpFactorCfg?.Value ?? 0.1f;
    // ---------------- Prestige ----------------
    private static ConfigEntry<bool>? prestigeEnabledCfg;
    private static ConfigEntry<int>? prestigeRequiredLevelCfg;
    private static ConfigEntry<int>? prestigeMilestonePointsCfg;
    private static ConfigEntry<int>? milestoneIntervalCfg;
    private static ConfigEntry<int>? milestonePointsCfg;
    /// <summary>
    /// With the default interval of 10, Levels 10, 20, and so on up to 100 are milestones, which
    /// gives ten of them by Level 100.
    /// </summary>
    public static int MilestoneInterval => milestoneIntervalCfg?.Value ?? 10;
    /// <summary>
    /// Falls back to 0, so without prestige ranks the milestones add no points.
    /// </summary>
    public static int MilestonePoints => milestonePointsCfg?.Value ?? 0;
    private static ConfigEntry<bool>? prestigeItemCostEnabledCfg;
    private static ConfigEntry<string>? prestigeItemNameCfg;
    private static ConfigEntry<int>? prestigeItemAmountCfg;

    /// <summary>
    /// Prestige fallbacks: enabled, reachable at Level 100 and costing one item when item cost is
    /// on.
    /// </summary>
    public static bool PrestigeEnabled => prestigeEnabledCfg?.Value ?? true;
    public static int PrestigeRequiredLevel => prestigeRequiredLevelCfg?.Value ?? 100;
    /// <summary>
    /// Points formula at Level 100 with the defaults: 100 x 1, plus 10 milestones x (0 + rank x 3).
    /// Rank 2 therefore gives 100 + 60 = 160.
    /// </summary>
    public static int PrestigeMilestonePoints => prestigeMilestonePointsCfg?.Value ?? 3;
    public static bool PrestigeItemCostEnabled => prestigeItemCostEnabledCfg?.Value ?? true;
    /// <summary>
    /// No literal fallback, so it is null until bound with "TrophyFader".
    /// </summary>
    public static string? PrestigeItemName => prestigeItemNameCfg?.Value;
    public static int PrestigeItemAmount => prestigeItemAmountCfg?.Value ?? 1;

    // ---------------- Character Migration ----------------
    private static ConfigEntry<MigrationMode>? migrationModeCfg;

    /// <summary>
    /// Falls back to converting a character's starting Level from its average skill XP.
    /// </summary>
    public static MigrationMode MigrationModeSetting => migrationModeCfg?.Value ?? MigrationMode.SkillXp;

    // ---------------- HUD ----------------
    private static ConfigEntry<bool>? xpBarEnabledCfg;
    private static ConfigEntry<float>? xpBarOffsetXCfg;
    private static ConfigEntry<float>? xpBarOffsetYCfg;
    private static ConfigEntry<float>? xpBarWidthCfg;
    private static ConfigEntry<float>? xpBarHeightCfg;
    /// <summary>
    /// Public constant, so the height fallback and the bound default share one value.
    /// </summary>
    public const float DefaultXpBarHeight = 25f;

    public static bool XpBarEnabled => xpBarEnabledCfg?.Value ?? true;
    /// <summary>
    /// Both offsets are measured from the health bar: negative X moves the bar left and negative Y
    /// moves it down.
    /// </summary>
    public static float XpBarOffsetX => xpBarOffsetXCfg?.Value ?? -20f;
    public static float XpBarOffsetY => xpBarOffsetYCfg?.Value ?? -65f;
    public static float XpBarWidth => xpBarWidthCfg?.Value ?? 260f;
    public static float XpBarHeight => xpBarHeightCfg?.Value ?? DefaultXpBarHeight;

    // ---------------- Admin ----------------
    private static ConfigEntry<bool>? adminEditCfg;
    /// <summary>
    /// Off by default. The skills-window editing it enables also requires devcommands and
    /// debugmode.
    /// </summary>
    public static bool AdminEditEnabled => adminEditCfg?.Value ?? false;

    /// <summary>
    /// Binds all settings in the fixed order, then carries over settings from version 2.0.
    /// </summary>
    public static void BindAll(ConfigFile config, IConfigSyncSink sync) {
        // Every setting is bound through this wrapper, which also receives the sync sink; the Bind
        // calls below reach it in the order they are written.
        var cfg = new OrderedConfig(config, sync);
        // Shared ranges: pct covers multipliers up to 10, share covers fractions from 0 to 1, and
        // dist covers radii up to 100 metres.
        var pct = new AcceptableValueRange<float>(0f, 10f);
        var share = new AcceptableValueRange<float>(0f, 1f);
        var dist = new AcceptableValueRange<float>(0f, 100f);
        // attrRange caps points per Level at 4; oLvl, xpOverRange and reqLvl all span 1 to 100.
        var attrRange = new AcceptableValueRange<int>(0, 4);
        var lvlBonus = new AcceptableValueRange<int>(0, 40);
        var lvlLossRange = new AcceptableValueRange<int>(0, 100);
        var itemRange = new AcceptableValueRange<int>(0, 999);
        var oLvl = new AcceptableValueRange<int>(1, 100);
        var xpOverRange = new AcceptableValueRange<int>(1, 100);
        var reqLvl = new AcceptableValueRange<int>(1, 100);

        // Each Bind call takes a section, key, default, description, a flag and an optional
        // accepted range. The flag is true for every gameplay setting and false for the HUD and
        // Admin ones.
        attributePointsPerLevelCfg = cfg.Bind("General", "Attribute points per level", 1,
            "Attribute points you get per Level. Each point raises one attribute by 1 (max 100 per attribute).",
            true, attrRange);
        // The interval range starts at 2, so a milestone can never fall on every single Level.
        milestoneIntervalCfg = cfg.Bind("General", "Milestone interval", 10,
            "Every this many Levels is a milestone that grants the extra points below.",
            true, new AcceptableValueRange<int>(2, 100));
        // Limited to 0 to 40 extra points per milestone by lvlBonus.
        milestonePointsCfg = cfg.Bind("General", "Milestone points", 0,
            "Extra attribute points per milestone (prestige adds more, see \"5 - Prestige\").\n"
            + "Points = Level x points per level + milestones reached x (milestone points + rank x milestone points per rank).\n"
            + "With the defaults a first run to Level 100 gives 100 points.",
            true, lvlBonus);
        multiplierCfg = cfg.Bind("General", "XP multiplier", 1f, "The multiplier applied to all XP gained for the Level skill.", true, pct);
        deathXpLossFractionCfg = cfg.Bind("General", "Death XP loss", 0.25f,
            "XP loss of current level progress on death.\n"
            + "If the loss is larger than your current progress, your skill level will drop\n"
            + "and the remaining loss is applied to the skill progress of the level below.\n"
            + "Example: You are level 25 with 12% progress and the loss is 25%.\n"
            + "You will drop to level 24 with 87% progress.\n"
            + "0 = no loss, 1 = lose 100% of one level worth of progress.",
            true, share);
        rebirthCostEnabledCfg = cfg.Bind("Rebirth", "Enable Rebirth costs", true,
            "If true, performing a Rebirth consumes levels and/or items as configured.", true, null);
        rebirthCostModeCfg = cfg.Bind("Rebirth", "Rebirth cost mode", RebirthCostMode.Both,
            "Which costs are applied when performing a Rebirth: None, LevelOnly, ItemOnly, Both.", true, null);
        rebirthLevelLossCfg = cfg.Bind("Rebirth", "Levels lost per Rebirth", 2,
            "How many 'Level' skill levels are lost when performing Rebirth (if mode includes Level).",
            true, lvlLossRange);
        rebirthItemNameCfg = cfg.Bind("Rebirth", "Rebirth item name", "Coins",
            "Prefab name of the item required for Rebirth (e.g. 'Coins', 'TrophyEikthyr').", true, null);
        rebirthItemAmountCfg = cfg.Bind("Rebirth", "Rebirth item amount", 999,
            "How many items are required when performing Rebirth (if mode includes Item).",
            true, itemRange);
        // The killer-centred radius is limited to 0 to 100 metres by dist.
        groupShareRadiusCfg = cfg.Bind("Groups", "GroupShareRadius", 50f,
            "Radius (in meters) around the killer in which party members (Social System party or Groups mod group) receive bonus XP.",
            true, dist);
        groupShareFactorCfg = cfg.Bind("Groups", "GroupShareFactor", 0.3f,
            "Fraction of the killer's XP that nearby party members receive (0.3 = 30%).",
            true, share);

        // All eight biome levels share the oLvl range of 1 to 100; only this first one explains
        // the full-or-reduced XP rule in its description.
        meadowsOptimalLevelCfg = cfg.Bind("XP Scaling", "Meadows optimal level", 15,
            "Optimal level for combat in the Meadows.\nAt or below this level: full XP, above this level: reduced XP.",
            true, oLvl);
        blackForestOptimalLevelCfg = cfg.Bind("XP Scaling", "BlackForest optimal level", 25,
            "Optimal level for combat in the Black Forest.", true, oLvl);
        swampOptimalLevelCfg = cfg.Bind("XP Scaling", "Swamp optimal level", 35,
            "Optimal level for combat in the Swamp.", true, oLvl);
        mountainOptimalLevelCfg = cfg.Bind("XP Scaling", "Mountain optimal level", 45,
            "Optimal level for combat in the Mountains.", true, oLvl);
        plainsOptimalLevelCfg = cfg.Bind("XP Scaling", "Plains optimal level", 55,
            "Optimal level for combat in the Plains.", true, oLvl);
        mistlandsOptimalLevelCfg = cfg.Bind("XP Scaling", "Mistlands optimal level", 65,
            "Optimal level for combat in the Mistlands.", true, oLvl);
        ashlandsOptimalLevelCfg = cfg.Bind("XP Scaling", "AshLands optimal level", 75,
            "Optimal level for combat in the Ashlands.", true, oLvl);
        deepNorthOptimalLevelCfg = cfg.Bind("XP Scaling", "DeepNorth optimal level", 85,
            "Optimal level for combat in the Deep North.", true, oLvl);
        xpMinFactorCfg = cfg.Bind("XP Scaling", "XP minimum factor", 0.05f,
            "Minimum XP factor for heavily overleveled biomes.\n"
            + "Example: 0.05 = you always get at least 5% of the XP,\n"
            + "no matter how far above the biome's optimal level you are.",
            true, new AcceptableValueRange<float>(0.01f, 1f));
        xpMaxOverLevelCfg = cfg.Bind("XP Scaling", "XP levels above optimal until minimum", 20,
            "How many levels above the biome's optimal level are needed\n"
            + "until the XP factor is reduced to xpMinFactor.\n"
            + "Example: 30 = at +30 levels or more you only get xpMinFactor.",
            true, xpOverRange);
        // The range's lower bound of 1 means no bonus, so a boss cannot be configured to give less
        // than a normal kill.
        bossXpMultiplierCfg = cfg.Bind("XP Scaling", "Boss XP multiplier", 5f,
            "Multiplier applied to XP gained from boss kills.\n"
            + "Example: 5 = bosses give 5x as much XP as normal, 1 = no bonus.\n"
            + "By default this only applies to your first victory over each boss\n"
            + "(see \"Boss XP multiplier: first kill only\").",
            true, new AcceptableValueRange<float>(1f, 10f));
        bossXpMultiplierFirstKillOnlyCfg = cfg.Bind("XP Scaling", "Boss XP multiplier: first kill only", true,
            "If enabled, the boss XP multiplier only applies the first time a given\n"
            + "player personally gets XP credit for a specific boss (e.g. Eikthyr).\n"
            + "Repeat kills of the same boss (farming, other characters' worlds, etc.)\n"
            + "give normal, non-multiplied XP. Tracked per player via a unique key,\n"
            + "independent of the world's global boss-defeated flags.", true, null);
        // Uses the same constant as the fallback property; an empty string switches skill-use XP
        // off.
        levelXpSkillNamesCfg = cfg.Bind("XP Scaling", "Skills granting Level XP on use", DefaultLevelXpSkills,
            "Comma-separated list of skills whose use grants Level XP (skills themselves never level through use).\n"
            + "Lets non-fighters keep up, e.g. the party member who mines and chops wood.\n"
            + "Example: Pickaxes,WoodCutting,Farming\nLeave empty to disable.", true, null);
        skillUseXpFactorCfg = cfg.Bind("XP Scaling", "Skill use XP factor", 0.10f,
            "Multiplier applied to the vanilla skill gain of the skills listed above before it is added as Level XP.\n"
            + "For scale: one pickaxe or axe hit is worth 1 before this factor, killing a Greydwarf about 9.",
            true, pct);

        prestigeEnabledCfg = cfg.Bind("Prestige", "Enable Prestige", true,
            "Enables the prestige system. Prestige allows you to reset your Level\n"
            + "after reaching a certain value and gain additional permanent attribute points.", true, null);
        prestigeRequiredLevelCfg = cfg.Bind("Prestige", "Required Level for Prestige", 100,
            "Minimum Level skill required in order to prestige.", true, reqLvl);
        // With the defaults, each rank adds 3 x 10 milestones = 30 points at Level 100. Rank 10
        // therefore reaches 100 + 300 = 400, the combined cap of four attributes at 100 each.
        prestigeMilestonePointsCfg = cfg.Bind("Prestige", "Milestone points per prestige rank", 3,
            "Every prestige rank makes each milestone (see \"1 - General\") worth this many more points.\n"
            + "Points at Level 100 with the defaults: rank 0 = 100, rank 1 = 130, rank 2 = 160, ... every rank\n"
            + "30 more, rank 10 = 400.\n"
            + "Prestige is possible until Level 100 gives every point the attributes can take (100 per attribute\n"
            + "with skills, 400 with the default four), so the maximum rank follows from these settings:\n"
            + "rank 10 with the defaults, more ranks with a smaller value here or with more attributes.\n"
            + "0 = prestige grants no points, it only resets the Level and raises the rank; ranks are then unlimited.",
            true, new AcceptableValueRange<int>(0, 40));
        prestigeItemCostEnabledCfg = cfg.Bind("Prestige", "Enable Prestige item cost", true,
            "If true, performing Prestige consumes items configured below.", true, null);
        prestigeItemNameCfg = cfg.Bind("Prestige", "Prestige item name", "TrophyFader",
            "Prefab name of the item required for Prestige (e.g. 'Coins', 'TrophyEikthyr').", true, null);
        prestigeItemAmountCfg = cfg.Bind("Prestige", "Prestige item amount", 1,
            "How many items are required when performing Prestige if item cost is enabled.",
            true, itemRange);
        useGlobalBossKeysCfg = cfg.Bind("Boss Progress", "Use global boss keys", false,
            "How defeated bosses are counted for other mods (e.g. bonus talent points per boss in TalentTree).\n"
            + "If true, the world-wide global boss keys count (shared by every player on the server,\n"
            + "including players who join later or were not nearby for the kill) instead of the per-player\n"
            + "unique keys (only granted to players who were in range when the boss died).", true, null);

        migrationModeCfg = cfg.Bind("Character Migration", "Skill conversion", MigrationMode.SkillXp,
            "How a character that was played without SkillsReworked gets its starting Level. Its skills are\n"
            + "reset to 0 in exchange — the player has to confirm this once, when the character first joins.\n"
            + "SkillXp: the average XP of all trained skills (level 1+), as the Level that much XP reaches.\n"
            + "HighestSkill: the level of the highest skill (generous).\n"
            + "BossProgress: the optimal Level (section 5) of the biome of the latest boss defeated.\n"
            + "PlayerChoice: the player picks one of the three.\n"
            + "Characters from SkillsReworked 1.x keep their Level; only their points and skills are reset.", true, null);

        // Binds two entries per attribute slot, the name and the skill list. Both are keyed by the
        // slot label rather than the name, so renaming an attribute does not change its keys or
        // move its points.
        foreach (var attribute in AttributeRegistry.All) {
            var label = SlotLabel(attribute);
            // The long explanation is appended only to slot 0's description, so it appears once in
            // the file rather than once per slot.
            attributeNameCfg[(int)attribute] = cfg.Bind("Attributes", label + " - Name", GetDefaultAttributeName(attribute),
                "Name of " + label.ToLowerInvariant() + ". The default (\"" + GetDefaultAttributeName(attribute) + "\") is shown translated into the game language;\n"
                + "any other name is shown as written."
                + ((int)attribute == 0 ? "\nUp to eight attributes, each with a name and a list of skills whose level equals the attribute's level.\n"
                    + "An attribute with an empty list is hidden and its points are refunded; with every list empty only\n"
                    + "Level and Prestige remain. Skills not listed anywhere level through use like in vanilla.\n"
                    + "Points belong to the attribute, not to its name: renaming keeps everyone's points. Moving skills to\n"
                    + "another attribute does not move points (players can respec with Rebirth)." : string.Empty), true, null);
            // Same pattern for the skill list: the default comes from DefaultAttributeSkills, and
            // the full entry syntax is explained only under slot 0.
            attributeSkillsCfg[(int)attribute] = cfg.Bind("Attributes", label + " - Skills", DefaultAttributeSkills[(int)attribute],
                "Comma-separated skills of " + label.ToLowerInvariant() + ". Empty = switched off."
                + ((int)attribute == 0 ? "\nEntries: the English skill name (Swords), the name a skill mod registers its skill with (Building),\n"
                    + "a numeric ID (1234567) or \"Name (ID)\" — then only the ID counts. Names are the same in every game\n"
                    + "language; translated names are not recognized. Type sr_skills in the console (F5)\n"
                    + "for the exact text of every skill. Unrecognized entries are named in the log and in the admin view.\n"
                    + "Easiest: switch on \"Edit attribute assignment\" (section Admin) and assign in the skills window.\n"
                    + "The first skill gives the attribute its icon. A skill listed under several attributes counts for the first.\n"
                    + "Moving a skill into a list replaces its vanilla level with the attribute's level; taking it out of the\n"
                    + "lists keeps its current level." : string.Empty), true, null);
        }

        // HUD settings pass false for the flag that every gameplay setting passes as true.
        xpBarEnabledCfg = cfg.Bind("HUD", "Show XP bar", true,
            "If true, the Level XP bar is shown on the HUD.", false, null);
        xpBarOffsetXCfg = cfg.Bind("HUD", "XP bar offset X", -20f,
            "Horizontal position of the XP bar, relative to the health bar.\nNegative = left, positive = right.",
            false, new AcceptableValueRange<float>(-2000f, 2000f));
        xpBarOffsetYCfg = cfg.Bind("HUD", "XP bar offset Y", -65f,
            "Vertical position of the XP bar, relative to the health bar.\nNegative = down, positive = up.",
            false, new AcceptableValueRange<float>(-2000f, 2000f));
        xpBarWidthCfg = cfg.Bind("HUD", "XP bar width", 260f, "Width of the XP bar fill area.",
            false, new AcceptableValueRange<float>(50f, 1500f));
        xpBarHeightCfg = cfg.Bind("HUD", "XP bar height", DefaultXpBarHeight,
            "Height of the XP bar fill area. The label text scales with the height.",
            false, new AcceptableValueRange<float>(5f, 100f));

        // Also passes false for that flag, like the HUD settings.
        adminEditCfg = cfg.Bind("Admin", "Edit attribute assignment", false,
            "If true, the skills window lets you assign skills to attributes by drag and drop and switch Level XP —\n"
            + "only while devcommands and debugmode are on. Attribute names stay in this file. Saving needs server admin rights;\n"
            + "the server stores the change and sends it to every player.", false, null);

        // Must come last: the migration pairs old locations with entries bound above, including
        // useGlobalBossKeysCfg and the first four skill-list entries. If it ran earlier, those
        // fields would still be null.
        MoveSettingsFrom20(config);
    }

    /// <summary>Pairs the settings stored in the numbered sections of version 2.0 with the current entries
    /// and hands them to the migration, together with the sections that are no longer used.</summary>
    private static void MoveSettingsFrom20(ConfigFile config) {
        // Maps each current section to the numbered section name under which its settings were
        // stored. In the last two pairs the two numbers appear in a different order.
        var sections = new Dictionary<string, string> {
            { "General", "1 - 1 - General" },
            { "Rebirth", "2 - 2 - Rebirth" },
            { "Groups", "3 - 3 - Groups" },
            { "XP Scaling", "5 - 5 - XP Scaling" },
            { "Prestige", "6 - 6 - Prestige" },
            { "Boss Progress", "7 - 7 - Boss Progress" },
            { "Character Migration", "8 - 9 - Character Migration" },
            { "HUD", "9 - 8 - HUD" }
        };
        // A second stored location for the HUD section, so HUD values are looked for under both "9
        // - 8 - HUD" and "8 - 8 - HUD".
        var old10Sections = new Dictionary<string, string> { { "HUD", "8 - 8 - HUD" } };
        // Each pair holds a stored definition and the current entry that should take its value.
        var moves = new List<KeyValuePair<ConfigDefinition, ConfigEntryBase>>();
        // Runs the scan once per mapping, so an entry whose section appears in both dictionaries
        // gets two pairs.
        foreach (var group in new[] { sections, old10Sections }) {
            // Enumerates the entries bound so far in this config file, which are the current ones.
            foreach (var entry in config) {
                var section = entry.Key.Section;
                // Keeps only the text after the first " - ", so a section "4 - Rebirth" reduces to
                // "Rebirth". A section without that separator, as every current one is, is used
                // whole.
                var dash = section.IndexOf(" - ", StringComparison.Ordinal);
                var group10 = dash >= 0 ? section.Substring(dash + 3) : section;
                // For example, the entry General / Death XP loss is paired with the definition "1
                // - 1 - General" / Death XP loss. Sections missing from the mapping, such as
                // Attributes or Admin, get no pair.
                if (group.TryGetValue(group10, out var newSection))
                    moves.Add(new KeyValuePair<ConfigDefinition, ConfigEntryBase>(new ConfigDefinition(newSection, entry.Key.Key), entry.Value));
            }
        }
        // This setting's stored location is the Skill Caps section under the same key, which the
        // section mapping cannot express, so it is paired by hand.
        moves.Add(new KeyValuePair<ConfigDefinition, ConfigEntryBase>(new ConfigDefinition("4 - 4 - Skill Caps", "Use global boss keys"), useGlobalBossKeysCfg!));
        // The four named keys map by position to attribute slots 0 to 3; for example, "Dexterity
        // skills" goes to slot 1, whose default list is Bows,Crossbows,Sneak.
        var attributeKeys = new[] { "Strength skills", "Dexterity skills", "Intelligence skills", "Endurance skills" };
        for (var i = 0; i < attributeKeys.Length; i++)
            moves.Add(new KeyValuePair<ConfigDefinition, ConfigEntryBase>(new ConfigDefinition("4 - 4 - Attributes", attributeKeys[i]), attributeSkillsCfg[i]!));
        // Every stored section name is handed over as no longer used, including the three that
        // have no current counterpart.
        var obsolete = sections.Values.Concat(old10Sections.Values).Concat(
            new[] { "4 - 4 - Attributes", "4 - 4 - Skill Caps", "7 - 7 - Skill Categories" });
        ConfigMigration.Apply(config, moves, obsolete);
    }
}
