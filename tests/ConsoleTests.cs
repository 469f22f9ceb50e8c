// Console commands and cheats, typed into the game's console: sr_skills, sr_setprestige, and
// raiseskill/resetskill on the add-on's own skills.
using System;
using System.Collections.Generic;
using System.Linq;
using SkillsReworked.Bootstrap;
using SkillsReworked.Persistence;
using SkillsReworked.Systems.Attributes;
using Xunit;

namespace SkillsReworked.Tests
{
    /// <summary>
    /// This class has no shared setup. Each test turns devcommands back off itself, and settings
    /// are changed inside using blocks.
    /// </summary>
    public class ConsoleTests
    {
        /// <summary>
        /// The config section that holds the "Enable Prestige" setting.
        /// </summary>
        private const string Prestige = "5 - Prestige";

        /// <summary>Types a line into the game's console and returns what it printed.</summary>
        internal static List<string> Run(string line)
        {
            var printed = new List<string>();
            Action<string> add = printed.Add;
            Console.instance.Printed += add;
            // The tick runs while the listener is still attached, so text printed during that
            // frame is captured too. The finally block detaches the listener even when the command
            // throws.
            try { Console.instance.TryRunCommand(line); TestWorld.World.Tick(); }
            finally { Console.instance.Printed -= add; }
            // The lines are returned in the order they were printed, so a test can compare whole
            // outputs or check the first line.
            return printed;
        }

        private static void Cheats(bool on)
        {
            // devcommands toggles, so it runs only when it must. Its own printed output is thrown
            // away.
            if (Console.instance.IsCheatsEnabled() != on) Run("devcommands");
        }

        /// <summary>Runs a cheat command with devcommands on, and turns them off again.</summary>
        internal static List<string> RunCheat(string line)
        {
            // The finally block turns devcommands off even when the command throws, so no later
            // test starts with cheats on.
            Cheats(true);
            try { return Run(line); }
            finally { Cheats(false); }
        }

        /// <summary>
        /// The skill dictionary is read directly, so a skill the player has no entry for gives 0.
        /// </summary>
        private static float Level(Player player, Skills.SkillType type) =>
            player.GetSkills().m_skillData.TryGetValue(type, out Skills.Skill skill) ? skill.m_level : 0f;

        /// <summary>
        /// This is the skill type that stands for an attribute. The console tests raise and reset
        /// it by name.
        /// </summary>
        private static Skills.SkillType Type(AttributeId attribute) => AttributeRegistry.GetSkillType(attribute);

        [Fact]
        public void SrSkillsListsEachSkillWithItsAttributeThenTheUnresolvedEntries()
        {
            TestWorld.NewCharacter();
            using (TestWorld.Setting("4 - XP Scaling", "Skills granting Level XP on use", "Pickaxes,Fishing"))
            using (TestWorld.Setting("8 - Attributes", "Attribute 3 - Skills", "ElementalMagic,Cooking"))
            {
                // With this Attribute 3 list, Fishing and Farming have no attribute. Fishing is on
                // the Level XP list and Farming is not, which yields the "yes" and "no" rows
                // checked below.
                List<string> lines = Run("sr_skills");

                Assert.Equal("[SkillsReworked] Skill (text for the config) → attribute", lines[0]);
                Assert.Contains(lines, l => l.Trim().StartsWith("Clubs") && l.EndsWith("→ Strength"));
                Assert.Contains(lines, l => l.Trim().StartsWith("Fishing") && l.EndsWith("→ –   Level XP: yes"));
                Assert.Contains(lines, l => l.Trim().StartsWith("Farming") && l.EndsWith("→ –   Level XP: no"));
                // Mapped rows come in the attributes' order, unmapped ones last.
                Assert.True(lines.FindIndex(l => l.EndsWith("→ Strength")) < lines.FindIndex(l => l.EndsWith("→ Intelligence")));
                Assert.True(lines.FindLastIndex(l => l.EndsWith("→ Endurance")) < lines.FindIndex(l => l.Contains("→ –")));
                int unresolved = lines.IndexOf("[SkillsReworked] Not recognized in the config:");
                Assert.True(unresolved > 0);
                // The Attribute 2 list still holds Dodge, which cannot be resolved. It is reported
                // under its own heading after the table, together with the list it came from.
                Assert.Contains("  'Dodge' in 'Attribute 2 skills'", lines.Skip(unresolved));
            }
        }

        [Fact]
        public void SrSetPrestigeIsACheatAndSetsTheLocalPlayersRank()
        {
            Player me = TestWorld.NewCharacter("Ragnar");
            Cheats(false);
            // With devcommands off, the command prints only the refusal and leaves the rank at 0.
            Assert.Equal(new[] { "'sr_setprestige' is a cheat command: turn on devcommands first." }, Run("sr_setprestige 2"));
            Assert.Equal(0, PlayerProgressionStore.GetPrestigeRank(me));

            Cheats(true);
            Assert.Equal(new[] { "[SkillsReworked] Set prestige for 'Ragnar' from 0 to 2." }, Run("sr_setprestige 2"));
            Assert.Equal(2, PlayerProgressionStore.GetPrestigeRank(me));
            Cheats(false);
        }

        [Theory]
        [InlineData("99", -1)]
        [InlineData("-1", 0)]
        public void SrSetPrestigeClampsTheRankToTheReachableMaximum(string rank, int expected)
        {
            Player me = TestWorld.NewCharacter();
            // Rank 99 should clamp to AttributePointService.MaxPrestigeRank, and rank −1 should
            // clamp to 0.
            if (expected < 0) expected = AttributePointService.MaxPrestigeRank;
            Cheats(true);
            Run("sr_setprestige " + rank);
            Cheats(false);
            Assert.Equal(expected, PlayerProgressionStore.GetPrestigeRank(me));
        }

        [Fact]
        public void SrSetPrestigeFindsALoadedPlayerByNameIgnoringCase()
        {
            Player me = TestWorld.NewCharacter();
            Player alice = TestWorld.World.AddPeerPlayer("Alice", me.transform.position);
            Cheats(true);
            // The name is matched without regard to case, even after two spaces, and the reply
            // uses the player's stored name "Alice".
            Assert.Equal(new[] { "[SkillsReworked] Set prestige for 'Alice' from 0 to 1." }, Run("sr_setprestige 1  aLiCe"));
            Assert.Equal(new[] { "[SkillsReworked] Player 'Bob' not found." }, Run("sr_setprestige 1 Bob"));
            Cheats(false);
            Assert.Equal(1, PlayerProgressionStore.GetPrestigeRank(alice));
            // Only the named player changes; the local player's rank stays at 0.
            Assert.Equal(0, PlayerProgressionStore.GetPrestigeRank(me));
        }

        [Theory]
        [InlineData("sr_setprestige", "Usage: sr_setprestige <rank> [playername]")]
        [InlineData("sr_setprestige two", "[SkillsReworked] Invalid rank: two")]
        public void SrSetPrestigeAnswersAMissingOrWrongRankWithItsUsage(string line, string first)
        {
            Player me = TestWorld.NewCharacter();
            Cheats(true);
            List<string> lines = Run(line);
            Cheats(false);
            // A missing rank prints the usage line first. A rank that is not a number prints
            // "Invalid rank" first, with the usage line after it.
            Assert.Equal(first, lines[0]);
            Assert.Contains("Usage: sr_setprestige <rank> [playername]", lines);
            Assert.Equal(0, PlayerProgressionStore.GetPrestigeRank(me));
        }

        [Fact]
        public void SrSetPrestigeIsRefusedWhilePrestigeIsDisabled()
        {
            Player me = TestWorld.NewCharacter();
            Cheats(true);
            using (TestWorld.Setting(Prestige, "Enable Prestige", "false"))
                Assert.Equal(new[] { "[SkillsReworked] Prestige is disabled in the configuration." }, Run("sr_setprestige 2"));
            Cheats(false);
            Assert.Equal(0, PlayerProgressionStore.GetPrestigeRank(me));
        }

        [Fact]
        public void RaiseSkillOnAnAttributeRaisesEverySkillItOwns()
        {
            Player me = TestWorld.NewCharacter();
            Cheats(true);
            Assert.Equal(new[] { "Skill Strength = 5" }, Run("raiseskill Strength 5"));
            // Raising adds to the current level, 5 + 3 = 8. The identifier M2Strength and the
            // shown name reach the same skill.
            Assert.Equal(new[] { "Skill Strength = 8" }, Run("raiseskill M2Strength 3"));
            Cheats(false);

            Assert.Equal(8f, Level(me, Type(AttributeId.Strength)));
            // Clubs and Pickaxes belong to Strength and follow it to 8. Bows belongs to Dexterity
            // and stays at 0.
            Assert.Equal(8f, Level(me, Skills.SkillType.Clubs));
            Assert.Equal(8f, Level(me, Skills.SkillType.Pickaxes));
            Assert.Equal(0f, Level(me, Skills.SkillType.Bows));
        }

        [Fact]
        public void ResetSkillOnAnAttributeLowersItsSkillsAndOnTheLevelClearsIt()
        {
            Player me = TestWorld.NewCharacter();
            Cheats(true);
            Run("raiseskill Dexterity 6");
            Run("raiseskill Level 10");
            // The name is matched in any case, and the Level is also found by its identifier,
            // M2CharacterLevel.
            Assert.Equal(new[] { "Skill Dexterity reset" }, Run("resetskill dexterity"));
            Assert.Equal(new[] { "Skill Level reset" }, Run("resetskill M2CharacterLevel"));
            Cheats(false);

            Assert.Equal(0f, Level(me, Type(AttributeId.Dexterity)));
            // Bows belongs to Dexterity, so resetting Dexterity clears it as well.
            Assert.Equal(0f, Level(me, Skills.SkillType.Bows));
            Assert.Equal(0f, Level(me, SkillsReworkedPlugin.LevelSkillType));
        }

        [Theory]
        [InlineData("raiseskill M2Endurance 2")]            // identifier
        [InlineData("raiseskill $m2_sr_attr_end_name 2")]   // name token
        [InlineData("raiseskill ENDURANCE 2")]              // shown name, any case
        public void OwnSkillsAreFoundByIdentifierNameTokenOrShownName(string line)
        {
            Player me = TestWorld.NewCharacter();
            Cheats(true);
            Assert.Equal(new[] { "Skill Endurance = 2" }, Run(line));
            Cheats(false);
            // Run belongs to Endurance, so it follows Endurance to 2.
            Assert.Equal(2f, Level(me, Skills.SkillType.Run));
        }

        [Theory]
        [InlineData("raiseskill Level 150", 100f)]
        [InlineData("raiseskill Level -5", 0f)]
        public void RaiseSkillKeepsAnOwnSkillWithin0To100(string line, float expected)
        {
            Player me = TestWorld.NewCharacter();
            Cheats(true);
            // The Level starts at 3. Then 3 + 150 = 153 is held at 100, and 3 − 5 = −2 is held at
            // 0.
            Run("raiseskill Level 3");
            Run(line);
            Cheats(false);
            Assert.Equal(expected, Level(me, SkillsReworkedPlugin.LevelSkillType));
        }

        [Fact]
        public void OtherNamesFallThroughToTheGame()
        {
            Player me = TestWorld.NewCharacter();
            Cheats(true);
            // "Attribute" is not one of the add-on's skills, so the game's own handler answers.
            // Resetting an unknown name works the same way.
            Assert.Equal(new[] { "Skill not found Attribute" }, Run("raiseskill Attribute 5 3"));
            Assert.Equal(new[] { "Skill not found Nonsense" }, Run("resetskill Nonsense"));
            Run("raiseskill Bows 4");
            Cheats(false);
            Assert.Equal(4f, Level(me, Skills.SkillType.Bows));
            // Raising Bows through the game leaves the Dexterity skill, which owns Bows, at 0.
            Assert.Equal(0f, Level(me, Type(AttributeId.Dexterity)));
        }

        [Fact]
        public void TabOptionsOfRaiseSkillAndResetSkillListTheOwnSkillsByNameToken()
        {
            foreach (string command in new[] { "raiseskill", "resetskill" })
            {
                List<string> options = Console.instance.GetTabOptions(command);
                Assert.Contains("Swords", options);
                Assert.Contains(LevelSkillRegistration.NameToken, options);
                Assert.Contains("$m2_sr_attr_str_name", options);
                Assert.Contains("Attribute 8", options);
                // Every option appears only once, so the add-on's skills do not repeat any name in
                // the list.
                Assert.Equal(options.Count, options.Distinct().Count());
            }
        }
    }
}
