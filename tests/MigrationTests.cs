// Character migration at the first login, the progression saved in the player's custom data, the
// values published on the player's ZDO, and the public API read by other add-ons.
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Managers;
using SkillsReworked.Api;
using SkillsReworked.Bootstrap;
using SkillsReworked.Persistence;
using SkillsReworked.Systems.Attributes;
using SkillsReworked.Systems.Migration;
using SkillsReworked.Systems.Prestige;
using SkillsReworked.UI.Dialogs;
using Xunit;

namespace SkillsReworked.Tests
{
    public class MigrationTests : IDisposable
    {
        /// <summary>
        /// The Level skill type; each test reads the character's Level through this value, and the
        /// API test checks that the public API reports the same type.
        /// </summary>
        private static readonly Skills.SkillType Level = SkillsReworkedPlugin.LevelSkillType;
        private static Host.GameWorld World => TestWorld.World;

        // A character saved before the add-on, with these skills, joins the world.
        private static Player Join(params (Skills.SkillType, float)[] skills) => World.Join("Bjorn", skills);

        /// <summary>
        /// Collects the text of every active Text under the custom GUI front, so Assert.Contains
        /// checks that the dialog shows a whole localized line and not just a fragment of one.
        /// </summary>
        private static string[] Shown() => GUIManager.CustomGUIFront.GetComponentsInChildren<UnityEngine.UI.Text>().Select(t => t.text).ToArray();

        /// <summary>
        /// Builds the expected text by localizing the token and then filling its placeholders, so a
        /// number such as 25 is checked inside the translated sentence.
        /// </summary>
        private static string L(string token, params object[] args) => string.Format(Localization.instance.Localize(token), args);

        /// <summary>
        /// TryGetValue adds no entry for a missing skill, and a missing skill reads as 0, the same
        /// as an untrained one.
        /// </summary>
        private static float SkillLevel(Player player, Skills.SkillType type) =>
            player.GetSkills().m_skillData.TryGetValue(type, out Skills.Skill skill) ? skill.m_level : 0f;

        /// <summary>
        /// This reads by string key and cannot tell a missing key from 0. The presence checks below
        /// use the out overload with the key's stable hash instead.
        /// </summary>
        private static int Zdo(Player player, string key) => player.m_nview.GetZDO().GetInt(key);

        private static void Kill(Player player, Heightmap.Biome biome) => World.Hit(player, World.SpawnCreature("Greydwarf", biome, 100f), 200f);

        // A test that fails with the dialog open must not leave the next character pending.
        public void Dispose()
        {
            // The dialog and MigrationService hold static state. xUnit calls Dispose after every
            // test, so closing the dialog here clears a pending migration even when an assert
            // threw.
            MigrationDialog.Close();
            // The logout test switches input to gamepad mode. This resets it so later tests drive
            // the UI by clicks.
            ZInput.SetGamepad(false);
        }

        [Fact]
        public void ConfirmingTheConversionSetsTheLevelResetsTheSkillsAndPublishesIt()
        {
            // Swords 30 and Run 20 give the same 25 that the SkillXp case of the conversion theory
            // expects for these skills. The dialog shows it before anything is applied.
            Player player = Join((Skills.SkillType.Swords, 30f), (Skills.SkillType.Run, 20f));
            Assert.Contains(L("$m2_sr_migration_level", 25), Shown());
            Assert.True(MigrationService.IsPending && MigrationDialog.IsOpen);
            // A kill while the migration is pending grants no Level XP, so Level stays at 0 until
            // the player confirms.
            Kill(player, Heightmap.Biome.Meadows);
            Assert.Equal(0f, SkillLevel(player, Level));

            var messages = new List<string>();
            Action<MessageHud.MessageType, string> listen = (type, text) => messages.Add(text);
            MessageHud.MessageShown += listen;
            // The handler is detached in finally, so a failing click cannot leave it attached to
            // the static MessageShown event for later tests.
            try { Assert.True(World.Click(null, L("$m2_sr_migration_confirm"))); }
            finally { MessageHud.MessageShown -= listen; }

            Skills.Skill level = player.GetSkills().m_skillData[Level];
            Assert.Equal(25f, level.m_level);
            // The carried-over XP is a float, so it is compared within 0.01.
            Assert.Equal(47.30f, level.m_accumulator, 0.01f);
            Assert.Equal(0f, SkillLevel(player, Skills.SkillType.Swords));
            Assert.Equal(0f, SkillLevel(player, Skills.SkillType.Run));
            // Besides setting the Level, confirming marks the character as migrated, publishes
            // Level 25 on the ZDO, shows a message and closes the dialog.
            Assert.True(PlayerProgressionStore.IsMigratedToAttributes(player));
            Assert.Equal(25, Zdo(player, SkillsReworkedApi.ZdoLevelKey));
            Assert.Contains(L("$m2_sr_migration_done", 25), messages);
            Assert.False(MigrationDialog.IsOpen || MigrationService.IsPending);
        }

        [Fact]
        public void LoggingOutMarksNothingSoTheDialogComesBackAndAGamepadCanConfirmIt()
        {
            Player first = Join((Skills.SkillType.Swords, 30f));
            // Logging out applies nothing and sets no mark.
            Assert.True(World.Click(null, L("$m2_sr_migration_logout")));

            // The relog creates a new Player object; NotSame proves this is a fresh login and not
            // the same character still in memory.
            Player again = World.LocalPlayer;
            Assert.NotSame(first, again);
            Assert.False(PlayerProgressionStore.IsMigratedToAttributes(again));
            // Swords keeps its 30 and the character is still unmigrated, so the dialog opens
            // again.
            Assert.Equal(30f, SkillLevel(again, Skills.SkillType.Swords));
            Assert.Contains(L("$m2_sr_migration_confirm"), Shown());

            // The focus starts on the last button (Log out); up selects Convert, A presses it.
            ZInput.SetGamepad(true);
            ZInput.Press("JoyDPadUp");
            // A tick after each press lets the dialog handle the input before the next press.
            World.Tick();
            ZInput.Press("JoyButtonA");
            World.Tick();
            // Converting keeps the same Player object; only logging out replaces it.
            Assert.Same(again, World.LocalPlayer);
            Assert.True(PlayerProgressionStore.IsMigratedToAttributes(again));
            Assert.Equal(30f, SkillLevel(again, Level));
        }

        [Fact]
        public void SavingWritesTheProgressionIntoCustomDataAndTheNextLoginRestoresIt()
        {
            Player player = TestWorld.NewCharacter();
            // 15 XP x the Level's step 0.1 = 1.5: Level 1 (needs 1) with 0.5 left and one point.
            Kill(player, Heightmap.Biome.BlackForest);
            Assert.True(AttributeAllocationFlow.Apply(player, new[] { new AttributeAllocationFlow.AttributePointAllocation { Attribute = AttributeId.Dexterity, Points = 1 } }).Changed);
            PlayerProgressionStore.SetPrestigeRank(player, 1);
            Skills.Skill level = player.GetSkills().m_skillData[Level];
            // The XP is captured before saving so it can be compared exactly after the round trip.
            float xp = level.m_accumulator;

            World.SaveProfile();
            Dictionary<string, string> data = player.m_customData;
            // The Level is written as a whole number.
            Assert.Equal(((int)level.m_level).ToString(), data["SkillsReworked.Level"]);
            // The XP is written in invariant-culture format, so the test parses it the same way.
            Assert.Equal(xp, float.Parse(data["SkillsReworked.LevelXp"], System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal("1", data["SkillsReworked.Attribute.Dexterity"]);
            // An attribute with no points is still written, as "0".
            Assert.Equal("0", data["SkillsReworked.Attribute.Attribute8"]);
            Assert.Equal("1", data["SkillsReworked.PrestigeRank"]);
            Assert.Equal("1", data["SkillsReworked.AttributesMigrated"]);

            // The relog builds a new Player from the saved data, so each value below is read back
            // from the custom data and not from memory.
            Player again = World.Relog();
            Assert.Equal(level.m_level, SkillLevel(again, Level));
            Assert.Equal(xp, again.GetSkills().m_skillData[Level].m_accumulator);
            Assert.Equal(1f, SkillLevel(again, AttributeRegistry.GetSkillType(AttributeId.Dexterity)));
            Assert.Equal(1, PlayerProgressionStore.GetPrestigeRank(again));
            Assert.False(MigrationDialog.IsOpen);
        }

        [Fact]
        public void ThePlayersZdoCarriesTheLevelAndRankAfterAKillAPrestigeAndASpawn()
        {
            Player player = TestWorld.NewCharacter();
            // A new character has no prestige key on its ZDO yet. The out overload returns false
            // for a missing key instead of reading 0.
            Assert.False(player.m_nview.GetZDO().GetInt(SkillsReworkedApi.ZdoPrestigeKey.GetStableHashCode(), out _));
            Kill(player, Heightmap.Biome.Meadows);
            int level = (int)SkillLevel(player, Level);
            Assert.True(level > 0);
            Assert.Equal(level, Zdo(player, SkillsReworkedApi.ZdoLevelKey));

            // With Level 100 and the Fader trophy in the inventory, PrestigeFlow.Execute succeeds.
            // The prestige then publishes Level 0 and rank 1.
            Systems.Progression.LevelProgressionService.SetLevel(player.GetSkills(), 100, 0f);
            World.Give(player, "TrophyFader", 1);
            Assert.True(PrestigeFlow.Execute(player).Success);
            Assert.Equal(0, Zdo(player, SkillsReworkedApi.ZdoLevelKey));
            Assert.Equal(1, Zdo(player, SkillsReworkedApi.ZdoPrestigeKey));

            // A rank back at 0 clears the published one; a new player object publishes on spawn.
            PlayerProgressionStore.SetPrestigeRank(player, 0);
            // Setting the rank back to 0 writes 0 under the key rather than removing it, so GetInt
            // still finds the key.
            Assert.True(player.m_nview.GetZDO().GetInt(SkillsReworkedApi.ZdoPrestigeKey.GetStableHashCode(), out int cleared) && cleared == 0);
            PlayerProgressionStore.SetPrestigeRank(player, 2);
            Player again = World.Relog();
            // Rank 2 was set on the old object and is published again by the new one when it
            // spawns.
            Assert.Equal(2, Zdo(again, SkillsReworkedApi.ZdoPrestigeKey));
        }

        [Theory]
        [InlineData("false", 1, false)]
        [InlineData("true", 2, true)]
        public void TheApiReadsLevelRankAndBossesFromUniqueOrGlobalKeys(string useGlobalKeys, int defeated, bool gdking)
        {
            Player player = TestWorld.NewCharacter();
            // Both the setting and the world key are disposed at the end of the test, which
            // restores the previous value and keys.
            using var setting = TestWorld.Setting("6 - Boss Progress", "Use global boss keys", useGlobalKeys);
            using var world = TestWorld.WorldKeys("defeated_gdking");
            // The kill gives the player Eikthyr's own unique key, "defeated_eikthyr".
            World.Hit(player, World.SpawnCreature("Eikthyr", Heightmap.Biome.Meadows, 500f, "defeated_eikthyr"), 1000f);
            PlayerProgressionStore.SetPrestigeRank(player, 3);
            Assert.Equal(Level, SkillsReworkedApi.LevelSkillType);
            Assert.Equal((int)SkillLevel(player, Level), SkillsReworkedApi.GetLevel(player));
            Assert.True(SkillsReworkedApi.GetLevel(player) > 0);
            Assert.Equal(3, SkillsReworkedApi.GetPrestigeLevel(player));
            // With global keys off, only the player's own Eikthyr key counts (1). With them on,
            // the world's Bonemass-free gdking key counts as well (2).
            Assert.Equal(defeated, SkillsReworkedApi.GetDefeatedBossCount(player));
            Assert.True(SkillsReworkedApi.HasDefeatedBoss(player, "defeated_eikthyr"));
            Assert.Equal(gdking, SkillsReworkedApi.HasDefeatedBoss(player, "defeated_gdking"));
        }

        // Swords 30 and Run 20 with Eikthyr's key of its own and Bonemass's key in the world.
        [Theory]
        [InlineData("SkillXp", 25, "$m2_sr_migration_name_xp")]
        [InlineData("HighestSkill", 30, "$m2_sr_migration_name_highest")]
        [InlineData("BossProgress", 35, "$m2_sr_migration_name_boss")]
        public void EachConversionSettingShowsAndAppliesTheLevelOfItsMethod(string mode, int expected, string methodName)
        {
            using var setting = TestWorld.Setting("7 - Character Migration", "Skill conversion", mode);
            using var world = TestWorld.WorldKeys("defeated_bonemass");
            // This overload also gives the joining character the unique key "defeated_eikthyr",
            // while Bonemass is defeated in the world.
            Player player = World.Join("Bjorn", new[] { (Skills.SkillType.Swords, 30f), (Skills.SkillType.Run, 20f) }, new[] { "defeated_eikthyr" });
            // SkillXp gives 25, HighestSkill gives Swords' 30, and BossProgress gives 35 from
            // Bonemass, the last boss defeated, as the boss-tier theory below shows.
            Assert.Contains(L("$m2_sr_migration_level", expected), Shown());
            Assert.Contains(L("$m2_sr_migration_method_note", L(methodName)), Shown());
            // Confirming applies exactly the level the dialog showed for the configured method.
            Assert.True(World.Click(null, L("$m2_sr_migration_confirm")));
            Assert.Equal(expected, (int)SkillLevel(player, Level));
        }

        [Fact]
        public void PlayerChoiceOffersTheThreeMethodsWithTheirLevels()
        {
            using var setting = TestWorld.Setting("7 - Character Migration", "Skill conversion", "PlayerChoice");
            Player player = Join((Skills.SkillType.Swords, 30f), (Skills.SkillType.Run, 20f));
            // The buttons come in this order: the three methods with their levels, then Log out
            // last. Boss progress shows 0 because this character has no boss keys.
            Assert.Equal(new[] { L("$m2_sr_migration_method_xp", 25), L("$m2_sr_migration_method_highest", 30), L("$m2_sr_migration_method_boss", 0), L("$m2_sr_migration_logout") },
                GUIManager.CustomGUIFront.GetComponentsInChildren<UnityEngine.UI.Button>().Select(b => b.GetComponentInChildren<UnityEngine.UI.Text>().text));
            Assert.True(World.Click(null, L("$m2_sr_migration_method_highest", 30)));
            Assert.Equal(30f, SkillLevel(player, Level));
            // Choosing the highest skill sets the Level with no XP left over.
            Assert.Equal(0f, player.GetSkills().m_skillData[Level].m_accumulator);
        }

        [Fact]
        public void ACharacterWithALevelKeepsItAndSpendsNoPointsUntilItMigrates()
        {
            // The character already has Level 12 from before, so the dialog shows the legacy intro
            // with Level 12 instead of a converted level.
            Player player = Join((Skills.SkillType.Swords, 30f), (Level, 12f));
            Assert.Contains(L("$m2_sr_migration_legacy_intro"), Shown());
            Assert.Contains(L("$m2_sr_migration_level", 12), Shown());
            var plan = new[] { new AttributeAllocationFlow.AttributePointAllocation { Attribute = AttributeId.Strength, Points = 1 } };
            // Attribute points cannot be spent while the migration is still open.
            Assert.False(AttributeAllocationFlow.Apply(player, plan).Changed);

            // The legacy confirm keeps Level 12 and still resets the old skills. After that,
            // points can be spent.
            Assert.True(World.Click(null, L("$m2_sr_migration_legacy_confirm")));
            Assert.Equal(12f, SkillLevel(player, Level));
            Assert.Equal(0f, SkillLevel(player, Skills.SkillType.Swords));
            Assert.True(AttributeAllocationFlow.Apply(player, plan).Changed);
            World.Relog();
            Assert.False(MigrationDialog.IsOpen);
        }

        [Theory]
        [InlineData(false, 0f)]
        [InlineData(true, 30f)]
        public void AFreshCharacterOrOneWithNoActiveAttributeIsMarkedSilently(bool noActiveAttribute, float swords)
        {
            var lists = new List<IDisposable>();
            // When noActiveAttribute is set, the skill lists of all eight attributes are emptied,
            // so no attribute manages any skill. Each setting is restored in finally.
            for (int i = 1; noActiveAttribute && i <= 8; i++) lists.Add(TestWorld.Setting("8 - Attributes", $"Attribute {i} - Skills", ""));
            try
            {
                // Either a character with no skills at all, or one with Swords 30 while no
                // attribute uses Swords.
                Player player = Join(noActiveAttribute ? new[] { (Skills.SkillType.Swords, swords) } : Array.Empty<(Skills.SkillType, float)>());
                Assert.False(MigrationDialog.IsOpen || MigrationService.IsPending);
                Assert.True(PlayerProgressionStore.IsMigratedToAttributes(player));
                // The character is marked without a dialog, and Swords keeps its level, 0 or 30,
                // because nothing was converted.
                Assert.Equal(swords, SkillLevel(player, Skills.SkillType.Swords));
            }
            finally { lists.ForEach(l => l.Dispose()); }
        }

        // The skill-based methods count only managed skills at level 1 or more (Run is taken out of
        // its attribute here); the whole XP of 30 levels lands exactly on Level 30.
        [Theory]
        [InlineData(MigrationMode.SkillXp, 30, 30f, 0f, 0f)]
        [InlineData(MigrationMode.HighestSkill, 30, 30.9f, 0f, 0f)]
        [InlineData(MigrationMode.SkillXp, 3, 2f, 100f, 0f)]
        [InlineData(MigrationMode.SkillXp, 0, 0.5f, 0f, 0f)]
        [InlineData(MigrationMode.HighestSkill, 0, 0.5f, 0f, 0f)]
        [InlineData(MigrationMode.PlayerChoice, 1, 1f, 0.5f, 0.5f)]
        public void SkillConversionsCountTrainedManagedSkills(MigrationMode mode, int level, float swords, float accumulator, float remainder)
        {
            // Attribute 4's list is replaced with one that leaves out Run, so Run's level of 90
            // must not count toward any method.
            using var setting = TestWorld.Setting("8 - Attributes", "Attribute 4 - Skills", "Unarmed,Blocking,Jump,Swim,Ride");
            Player player = TestWorld.NewCharacter();
            Skills.Skill sword = player.GetSkills().GetSkill(Skills.SkillType.Swords);
            // The cases cover a whole-level Swords (30 gives 30), a fraction dropped by
            // HighestSkill (30.9 gives 30), accumulated XP lifting SkillXp (level 2 plus 100 gives
            // 3), and 0.5 counting as untrained (gives 0).
            sword.m_level = swords;
            sword.m_accumulator = accumulator;
            player.GetSkills().GetSkill(Skills.SkillType.Run).m_level = 90f;

            // Compute is called directly, with no dialog and no change to the character.
            MigrationCalculator.Result result = MigrationCalculator.Compute(player, mode);
            Assert.Equal(level, result.Level);
            Assert.Equal(remainder, result.Remainder, 0.01f);
        }

        // The last boss defeated in order gives its biome's optimal Level, whether the key is the
        // player's or the world's, whatever "Use global boss keys" says.
        [Theory]
        [InlineData(new string[0], new string[0], 0)]
        [InlineData(new[] { "defeated_bonemass" }, new[] { "defeated_eikthyr" }, 35)]
        [InlineData(new[] { "defeated_eikthyr" }, new[] { "defeated_fader" }, 75)]
        public void BossProgressTakesTheLastDefeatedTier(string[] unique, string[] global, int level)
        {
            Player player = TestWorld.NewCharacter();
            foreach (string key in unique) player.AddUniqueKey(key);
            using var world = TestWorld.WorldKeys(global);
            // Bonemass comes after Eikthyr and gives 35, and Fader gives 75, whichever of the two
            // key sets holds the later boss.
            Assert.Equal(level, MigrationCalculator.Compute(player, MigrationMode.BossProgress).Level);
        }

        // Missing keys leave the loaded skills as they are; unreadable or out-of-range values read
        // as 0 and are clamped to 0..100.
        [Theory]
        [InlineData(null, null, null, 7f, 1.5f, 3f)]
        [InlineData("250", "2.5", "4", 100f, 2.5f, 4f)]
        [InlineData("abc", "1,5", "7.5", 0f, 0f, 0f)]
        [InlineData("-3", "-2", "-1", 0f, 0f, 0f)]
        public void RestoringReadsMissingOrMalformedCustomDataSafely(string level, string xp, string strength, float expectedLevel, float expectedXp, float expectedStrength)
        {
            Player player = TestWorld.NewCharacter();
            Skills.Skill levelSkill = player.GetSkills().GetSkill(Level);
            Skills.Skill strengthSkill = player.GetSkills().GetSkill(AttributeRegistry.GetSkillType(AttributeId.Strength));
            (levelSkill.m_level, levelSkill.m_accumulator, strengthSkill.m_level) = (7f, 1.5f, 3f);
            player.m_customData.Clear();
            if (level != null) player.m_customData["SkillsReworked.Level"] = level;
            if (xp != null) player.m_customData["SkillsReworked.LevelXp"] = xp;
            if (strength != null) player.m_customData["SkillsReworked.Attribute.Strength"] = strength;

            // In these cases, 250 is clamped to 100, and "abc", "1,5" and negative numbers read as
            // 0. An attribute count of "7.5" also gives 0, while "4" is accepted.
            ProgressionPersistence.Restore(player);
            Assert.Equal(expectedLevel, levelSkill.m_level);
            Assert.Equal(expectedXp, levelSkill.m_accumulator);
            Assert.Equal(expectedStrength, strengthSkill.m_level);
        }

        [Fact]
        public void NothingIsStoredWithoutCustomDataUntilRestoredOrWhileMigrationIsPending()
        {
            Player player = TestWorld.NewCharacter();
            // When the custom data is null, Restore followed by Save creates it and writes the
            // attribute values, such as Strength "0".
            player.m_customData = null;
            ProgressionPersistence.Restore(player);
            player.Save(new ZPackage());
            Assert.Equal("0", player.m_customData["SkillsReworked.Attribute.Strength"]);

            Player mate = World.AddPeerPlayer("Mate", default);
            mate.Save(new ZPackage());
            // A peer's Player object writes no progression keys into its custom data.
            Assert.Empty(mate.m_customData);

            Player joined = Join((Skills.SkillType.Swords, 30f));
            joined.Save(new ZPackage());
            // While the migration is pending, saving writes no attribute values.
            Assert.DoesNotContain("SkillsReworked.Attribute.Strength", joined.m_customData.Keys);
        }
    }
}
