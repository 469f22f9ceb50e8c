// Settings at run time (changed in game and on disk), the 2.0 config migration, the language change,
// and skills that a second add-on registers.
using System;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using Host;
using SkillsReworked.Bootstrap;
using SkillsReworked.Systems.Attributes;
using UnityEngine;
using Xunit;

namespace SkillsReworked.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// The section that holds each attribute's name and skill list.
        /// </summary>
        private const string Attributes = "8 - Attributes";

        private static float Level(Player player, Skills.SkillType type) =>
            player.GetSkills().m_skillData.TryGetValue(type, out Skills.Skill skill) ? skill.m_level : 0f;

        /// <summary>
        /// Sets the Dexterity attribute skill and applies attributes, so every skill mapped to
        /// Dexterity takes that level.
        /// </summary>
        private static Player CharacterWithDexterity(float level)
        {
            Player me = TestWorld.NewCharacter();
            me.GetSkills().GetSkill(AttributeRegistry.GetSkillType(AttributeId.Dexterity)).m_level = level;
            AttributeApplyService.Apply(me);
            return me;
        }

        private static string Shown(params string[] tokens)
        {
            GameObject found = TestWorld.World.Find(null, tokens);
            if (found == null) return null;
            // A button is found by its name; its label is the text below it.
            var text = found.GetComponentInChildren<UnityEngine.UI.Text>();
            // The named label is preferred, and the first child text is the fallback. A missing
            // object gives null, which the language test uses to check that text is gone.
            return GameWorld.Label(found) ?? (text != null ? text.text : null);
        }

        // Rewrites one "key = value" line in its [section], as a player editing the file does.
        private static void EditFile(string section, string key, string value)
        {
            // The current section is taken from each [header] line, and only the matching key
            // inside the matching section is replaced. Every other line is written back unchanged.
            string path = TestWorld.Config.ConfigFilePath;
            string[] lines = File.ReadAllLines(path);
            string current = null;
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[")) current = line.Trim('[', ']');
                else if (current == section && line.Split('=')[0].Trim() == key) lines[i] = key + " = " + value;
            }
            File.WriteAllLines(path, lines);
        }

        [Fact]
        public void ASettingChangedInGameRemapsTheSkillsAndRefreshesTheWindow()
        {
            Player me = CharacterWithDexterity(7f);
            TestWorld.World.OpenSkills();
            // Remapping Attribute 2, Dexterity by default, to Swords and Fishing gives Fishing the
            // attribute's 7 at once, and renaming it relabels the open window.
            using (TestWorld.Setting(Attributes, "Attribute 2 - Skills", "Swords,Fishing"))
            using (TestWorld.Setting(Attributes, "Attribute 2 - Name", "Agility"))
            {
                Assert.Equal(7f, Level(me, Skills.SkillType.Fishing));
                Assert.Equal("Agility", Shown("SkillsDialog", "Agility"));
            }
            // Disposing the settings restores the old list and name, and the window shows
            // Dexterity again.
            Assert.Equal("Dexterity", Shown("SkillsDialog", "Dexterity"));
            TestWorld.World.Click(null, "Closebutton");
        }

        [Fact]
        public void ABatchOfSettingsIsAppliedOnceAtItsEnd()
        {
            Player me = CharacterWithDexterity(4f);
            ConfigEntryBase dexterity = TestWorld.Entry(Attributes, "Attribute 2 - Skills");
            string old = dexterity.GetSerializedValue();
            try
            {
                SkillsReworkedPlugin.ApplyConfigBatch(() =>
                {
                    dexterity.SetSerializedValue("Swords,Cooking");
                    // Inside the batch, the changed list is not applied yet, so Cooking is still
                    // 0.
                    Assert.Equal(0f, Level(me, Skills.SkillType.Cooking));
                });
                // The batch applies its changes after the callback returns, and only then does
                // Cooking take Dexterity's 4.
                Assert.Equal(4f, Level(me, Skills.SkillType.Cooking));
            }
            finally { dexterity.SetSerializedValue(old); }
        }

        [Fact]
        public void AConfigFileEditedOnDiskIsReloadedAndShownAtOnce()
        {
            Player me = CharacterWithDexterity(5f);
            using (TestWorld.Setting("9 - HUD", "XP bar width", "260"))
            using (TestWorld.Setting(Attributes, "Attribute 2 - Skills", TestWorld.Entry(Attributes, "Attribute 2 - Skills").GetSerializedValue()))
            {
                TestWorld.World.Tick();
                EditFile("9 - HUD", "XP bar width", "412.5");
                EditFile(Attributes, "Attribute 2 - Skills", "Swords,Farming,Nonsense");
                // After two ticks, the file edits are loaded: the bar width 412.5 resizes the HUD
                // bar, Farming takes Dexterity's 5, and "Nonsense" is reported as unresolved for
                // Attribute 2.
                TestWorld.World.Tick(2);

                Assert.Equal(412.5f, ModConfig.XpBarWidth);
                GameObject bar = TestWorld.World.Find(Hud.instance.gameObject, "SkillsReworked_LevelXpBar");
                Assert.Equal(412.5f, ((RectTransform)bar.transform).sizeDelta.x);
                Assert.Equal(5f, Level(me, Skills.SkillType.Farming));
                Assert.Contains(AttributeMappingService.GetUnresolvedEntries(), e => e.Text == "Nonsense" && e.Setting == "Attribute 2 skills");
            }
            // One more tick after the settings are restored lets the restored values take effect
            // before the next test.
            TestWorld.World.Tick();
        }

        /// <summary>Binds every setting to a config file written by 2.0, then back to the plug-in's.</summary>
        private static string Migrate(string oldFile, Func<string> read)
        {
            ConfigFile plugins = TestWorld.Config;
            // Each call writes its old file into a new folder with a unique name, so runs do not
            // share a file.
            string folder = Path.Combine(Path.GetTempPath(), "SkillsReworkedMigration-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "old.cfg");
            File.WriteAllText(path, oldFile);
            try
            {
                // Passing true makes BepInEx save the bound entries to this file, so the migrated
                // file can be read back from disk.
                ModConfig.BindAll(new ConfigFile(path, true));
                // The callback runs while the settings are bound to the old file, and finally
                // rebinds the plug-in's own file even if the callback throws.
                return read();
            }
            finally
            {
                ModConfig.BindAll(plugins);
            }
        }

        [Fact]
        public void A20ConfigHasItsValuesMovedAndItsOldSectionsDroppedAndIsSaved()
        {
            string path = null;
            string strength = Migrate(
                "[1 - 1 - General]\nMilestone interval = 5\n\n[4 - 4 - Attributes]\nStrength skills = Swords,Axes\n" +
                "Endurance skills = Run\n\n[4 - 4 - Skill Caps]\nEnable skill caps = true\nUse global boss keys = true\n\n" +
                "[7 - 7 - Skill Categories]\nActive skills = Swords\n\n[My notes]\nKeep = yes\n",
                () =>
                {
                    // The path of the file in use is captured here, because it is only known while
                    // bound, and it is read after Migrate returns.
                    path = ModConfig.AttributeSkillsEntry(AttributeId.Strength).ConfigFile.ConfigFilePath;
                    Assert.Equal(5, ModConfig.MilestoneInterval);
                    Assert.True(ModConfig.UseGlobalBossKeys);
                    Assert.Equal("Run", ModConfig.GetAttributeSkills(AttributeId.Endurance));
                    return ModConfig.GetAttributeSkills(AttributeId.Strength);
                });

            Assert.Equal("Swords,Axes", strength);
            // The saved file has the new section names and the values moved into them. The old
            // numbered sections and Skill Categories are gone, and an unrelated [My notes] section
            // is kept.
            string file = File.ReadAllText(path);
            Assert.Contains("[1 - General]", file);
            Assert.Contains("Milestone interval = 5", file);
            Assert.Contains("Attribute 1 - Skills = Swords,Axes", file);
            Assert.DoesNotContain(" - 4 - ", file);
            Assert.DoesNotContain("Skill Categories", file);
            Assert.DoesNotContain("1 - 1 - General", file);
            Assert.Contains("[My notes]", file);
        }

        [Theory]
        [InlineData("[8 - 9 - Character Migration]\nSkill conversion = HighestSkill\n", "7 - Character Migration", "Skill conversion", "HighestSkill")]
        [InlineData("[8 - 8 - HUD]\nXP bar width = 310\n", "9 - HUD", "XP bar width", "310")]
        [InlineData("[9 - 8 - HUD]\nXP bar width = 300\n[8 - 8 - HUD]\nXP bar width = 310\n", "9 - HUD", "XP bar width", "300")]
        [InlineData("[4 - 4 - Attributes]\nIntelligence skills = Cooking\n", Attributes, "Attribute 3 - Skills", "Cooking")]
        [InlineData("[5 - XP Scaling]\nMeadows optimal level = 12\n", "4 - XP Scaling", "Meadows optimal level", "15")]
        public void The20MigrationPairsEachOldSectionAndKeyWithTodaysEntry(string oldFile, string section, string key, string expected)
        {
            // The entry is looked up by section and key in the file bound at that moment, through
            // the Strength entry's ConfigFile.
            string value = Migrate(oldFile, () => ModConfig.AttributeSkillsEntry(AttributeId.Strength).ConfigFile
                .First(e => e.Key.Section == section && e.Key.Key == key).Value.GetSerializedValue());
            // When [9 - 8 - HUD] and [8 - 8 - HUD] both appear, the first one's 300 wins. The old
            // "[5 - XP Scaling]" value of 12 is not taken over, so the entry reads 15.
            Assert.Equal(expected, value);
        }

        [Fact]
        public void TheNamesAndButtonsFollowTheLanguageButAConfiguredNameIsShownAsWritten()
        {
            Player me = TestWorld.NewCharacter();
            TestWorld.World.OpenSkills();
            try
            {
                using (TestWorld.Setting(Attributes, "Attribute 3 - Name", "Wisdom"))
                {
                    // After the language changes and a tick, the attribute names and the Apply
                    // button follow German, while the configured name Wisdom stays as written.
                    Localization.instance.SetLanguage("German");
                    TestWorld.World.Tick();
                    Assert.Equal("Stärke", Shown("SkillsDialog", "Stärke"));
                    Assert.Equal("Wisdom", Shown("SkillsDialog", "Wisdom"));
                    Assert.Equal("Übernehmen", Shown("SkillsDialog", "Übernehmen"));
                    // The console's raiseskill accepts the localized name. Raising Strength also
                    // sets Clubs, a skill that follows it.
                    Assert.Equal(new[] { "Skill Stärke = 2" }, ConsoleTests.RunCheat("raiseskill stärke 2"));
                    Assert.Equal(2f, Level(me, Skills.SkillType.Clubs));

                    Localization.instance.SetLanguage("English");
                    TestWorld.World.Tick();
                    Assert.Equal("Strength", Shown("SkillsDialog", "Strength"));
                    Assert.Equal("Apply", Shown("SkillsDialog", "Apply"));
                    // After switching back, no German label is left in the window.
                    Assert.Null(Shown("SkillsDialog", "Stärke"));
                }
            }
            finally
            {
                // The language is reset only when needed, and the window is closed even if an
                // assert failed.
                if (Localization.instance.GetSelectedLanguage() != "English") Localization.instance.SetLanguage("English");
                TestWorld.World.Click(null, "Closebutton");
            }
        }

        [Fact]
        public void ASecondAddOnsSkillCanBeAssignedAndFollowsItsAttribute()
        {
            Player me = TestWorld.NewCharacter();
            Skills.SkillType building = TestWorld.AddonSkillType;
            Assert.Contains(me.GetSkills().GetSkillList(), s => s.m_info.m_skill == building);
            // Before it is assigned, the add-on's Building skill is listed under its id with "→
            // –".
            Assert.Contains(ConsoleTests.Run("sr_skills"), l => l.Trim().StartsWith($"Building ({(int)building})") && l.Contains("→ –"));

            using (TestWorld.Setting(Attributes, "Attribute 5 - Skills", "Building"))
            {
                // The attribute's own skill is raised by its console name. Building follows it to
                // 3, and the listing then ends with "→ Attribute 5".
                Assert.Equal(new[] { "Skill Attribute 5 = 3" }, ConsoleTests.RunCheat("raiseskill M2Attribute5 3"));
                Assert.Equal(3f, Level(me, building));
                Assert.Contains(ConsoleTests.Run("sr_skills"), l => l.Trim().StartsWith($"Building ({(int)building})") && l.EndsWith("→ Attribute 5"));
            }
        }

        [Theory]
        [InlineData("{0}")]               // its name
        [InlineData("{1}")]               // its id
        [InlineData("Bauen ({1})")]       // "Name (id)": only the id counts
        [InlineData("Swords, {0} ")]      // within a list, spaces around entries ignored
        [InlineData("{0}z")]              // unknown: listed as not recognized
        public void AnAttributeListEntryNamesASkillByNameIdOrNameWithId(string form)
        {
            Player me = CharacterWithDexterity(0f);
            Skills.SkillType building = TestWorld.AddonSkillType;
            // The entry is built from the add-on skill's name, its numeric id, or both. The "Bauen
            // ({1})" case shows that only the id counts in the "Name (id)" form.
            string entry = string.Format(form, TestWorld.AddonSkill, (int)building);
            // Attribute 5 is set to 6 before the list is applied, so a recognized entry shows up
            // as Building reaching 6.
            me.GetSkills().GetSkill(AttributeRegistry.GetSkillType(AttributeId.Attribute5)).m_level = 6f;
            using (TestWorld.Setting(Attributes, "Attribute 5 - Skills", entry))
            {
                bool known = !form.EndsWith("z");
                Assert.Equal(known ? 6f : 0f, Level(me, building));
                Assert.Equal(known, AttributeMappingService.TryGetAttributeFor(building, out AttributeId attribute) && attribute == AttributeId.Attribute5);
                // An unrecognized entry is reported with its exact text under the label "Attribute
                // 5 skills", and a recognized one is not reported.
                Assert.Equal(!known, AttributeMappingService.GetUnresolvedEntries().Any(e => e.Text == entry && e.Setting == "Attribute 5 skills"));
            }
        }
    }
}
