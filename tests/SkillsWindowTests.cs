// The skills window (issue 4) as a player meets it: the grouped list, allocation, Apply, Reset and
// Rebirth, Prestige, the inventory marker, the gamepad and the labels' language, through the window's
// own buttons and fields.
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using SkillsReworked.Bootstrap;
using SkillsReworked.Persistence;
using SkillsReworked.Systems.Attributes;
using SkillsReworked.Systems.Progression;
using UnityEngine;
using Xunit;

namespace SkillsReworked.Tests
{
    /// <summary>Opens and reads the skills window as the host example does.</summary>
    internal static class SkillsWindow
    {
        /// <summary>
        /// Every helper acts on the one world that TestWorld starts on first use, so they all share
        /// one game state.
        /// </summary>
        public static GameWorld World => TestWorld.World;

        /// <summary>A fresh character at the given Level and rank, with the skills window open.</summary>
        public static Player Open(int level = 0, int rank = 0)
        {
            // A new character replaces the other players, so each test starts from a fresh skill
            // set; level and rank are set before the window opens, so it opens on that state.
            Player player = TestWorld.NewCharacter();
            LevelProgressionService.SetLevel(player.GetSkills(), level, 0f);
            PlayerProgressionStore.SetPrestigeRank(player, rank);
            World.OpenSkills();
            return player;
        }

        /// <summary>The shown rows' names (and headers' texts), top to bottom.</summary>
        public static string[] Rows() => InventoryGui.instance.m_skillsDialog.m_listRoot.Cast<Transform>()
            .Where(e => e.gameObject.activeSelf)
            .OrderByDescending(e => ((RectTransform)e).anchoredPosition.y)
            .Select(e => GameWorld.Label((e.Find("name") ?? e.Find("Text")).gameObject)).ToArray();

        /// <summary>The shown text at the given names, or null when nothing is shown there.</summary>
        public static string Text(params string[] tokens)
        {
            GameObject found = World.Find(null, tokens);
            // A missing object yields null instead of throwing; when the found object has no label
            // of its own, as a button whose word sits on a child, the first UI Text at or below it
            // is read instead.
            return found == null ? null : GameWorld.Label(found) ?? GameWorld.Label(found.GetComponentInChildren<UnityEngine.UI.Text>().gameObject);
        }

        /// <summary>
        /// First throws when no row has that name, so a mistyped name fails the test at once.
        /// </summary>
        public static GameObject Row(string name) => InventoryGui.instance.m_skillsDialog.m_elements
            .First(e => GameWorld.Label(e.transform.Find("name").gameObject) == name);

        /// <summary>True when the object at the path under the named row is shown.</summary>
        public static bool Shown(string row, params string[] path)
        {
            Transform t = Row(row).transform;
            // Each step searches only the previous object's direct children; once a step misses, t
            // stays null and the rest of the path is skipped instead of throwing.
            foreach (string name in path) t = t != null ? t.Find(name) : null;
            // activeInHierarchy is also false when a parent is hidden, so a control inside a
            // hidden row counts as not shown.
            return t != null && t.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// The counter is an input field, so the pending points are read from its text, as the
        /// player sees and types them.
        /// </summary>
        public static string Counter(string row) => World.Find(null, row, "Counter").GetComponent<UnityEngine.UI.InputField>().text;

        /// <summary>
        /// Fails at once, naming the path, when no such button is found, instead of letting later
        /// asserts fail for an unrelated reason.
        /// </summary>
        public static void Click(params string[] tokens) => Assert.True(World.Click(null, tokens), "no button " + string.Join(" ", tokens));

        /// <summary>
        /// Takes the enum member's name, not the shown label, so callers write "WoodCutting" where
        /// the list shows "Wood Cutting"; an unknown name throws.
        /// </summary>
        public static float Level(Player player, string skill) => player.GetSkills().GetSkillLevel(Enum.Parse<Skills.SkillType>(skill));

        /// <summary>
        /// Attributes are stored as skills, so an attribute's level is read through the skill type
        /// the registry maps it to.
        /// </summary>
        public static float Attribute(Player player, AttributeId attribute) => player.GetSkills().GetSkillLevel(AttributeRegistry.GetSkillType(attribute));
    }

    /// <summary>
    /// xUnit makes a new instance for each test and disposes it afterwards, so each test collects
    /// only its own messages.
    /// </summary>
    public class SkillsWindowTests : IDisposable
    {
        /// <summary>
        /// Every text the message HUD shows, in order; tests read the last one, or clear the list
        /// before the step they check.
        /// </summary>
        private readonly List<string> _messages = new List<string>();
        private readonly Action<MessageHud.MessageType, string> _listener;

        public SkillsWindowTests()
        {
            _listener = (type, text) => _messages.Add(text);
            // Subscribed on construction, so messages raised during a test's own setup are caught
            // too.
            MessageHud.MessageShown += _listener;
        }

        /// <summary>
        /// The event is static, so without this an earlier test's list would keep filling.
        /// </summary>
        public void Dispose() => MessageHud.MessageShown -= _listener;

        private static GameWorld World => TestWorld.World;

        [Fact]
        public void ListShowsLevelThenEachAttributeWithItsSkillsCollapsedThenUnassignedSkills()
        {
            // Dexterity is given Knives and Bows, and attribute 4 no skills; the test expects no
            // Endurance row, so only three attributes follow Level.
            using (TestWorld.Setting("8 - Attributes", "Attribute 2 - Skills", "Knives,Bows"))
            using (TestWorld.Setting("8 - Attributes", "Attribute 4 - Skills", ""))
            {
                SkillsWindow.Open();
                string[] rows = SkillsWindow.Rows();
                // Only the first four rows are fixed; unassigned skills such as Swords follow
                // them, so only their presence is checked.
                Assert.Equal(new[] { "Level", "Strength", "Dexterity", "Intelligence" }, rows.Take(4));
                Assert.Contains("Swords", rows.Skip(4));
                Assert.DoesNotContain("Endurance", rows);
                Assert.DoesNotContain("Clubs", rows);

                // The > button toggles a group: the first click lists Strength's skills right
                // under it in the asserted order, the second folds them back.
                SkillsWindow.Click("Strength", ">");
                Assert.Equal(new[] { "Level", "Strength", "Clubs", "Polearms", "Spears", "Axes", "Pickaxes", "Wood Cutting", "Dexterity" },
                    SkillsWindow.Rows().Take(9));
                SkillsWindow.Click("Strength", ">");
                Assert.DoesNotContain("Clubs", SkillsWindow.Rows());

                // A full open collapses what was expanded.
                SkillsWindow.Click("Strength", ">");
                // Closing and reopening through the inventory's Skills button is a full open,
                // unlike the rebuild after Apply, so the expanded group is not kept.
                SkillsWindow.Click("Closebutton");
                SkillsWindow.Click("Info", "Skills");
                Assert.DoesNotContain("Clubs", SkillsWindow.Rows());
            }
        }

        [Fact]
        public void PlusMinusAndTypedCounterChangeThePendingPointsAndPreviewTheLevels()
        {
            // Level 10 gives 10 points for the levels plus 2 for the first milestone, so the badge
            // starts at 12.
            SkillsWindow.Open(level: 10);
            Assert.Equal("12", SkillsWindow.Text("SkillsReworked_PointsBadge", "Text"));

            SkillsWindow.Click("Strength", "+");
            SkillsWindow.Click("Strength", "+");
            SkillsWindow.Click("Strength", "+");
            // Three + and one - leave 2 pending on Strength and the badge at 12 - 2 = 10; with
            // points pending, the Rebirth button reads Reset.
            SkillsWindow.Click("Strength", "-");
            Assert.Equal("2", SkillsWindow.Counter("Strength"));
            Assert.Equal("10", SkillsWindow.Text("SkillsReworked_PointsBadge", "Text"));
            Assert.Equal("Reset", SkillsWindow.Text("Rebirth"));
            // Expanded, the group previews the pending 2 as the level of Strength and of each of
            // its skills before anything is applied.
            SkillsWindow.Click("Strength", ">");
            Assert.Equal("2", SkillsWindow.Text("Strength", "leveltext"));
            Assert.Equal("2", SkillsWindow.Text("Wood Cutting", "leveltext"));

            // A typed value is clamped to the unspent points; the + then stops.
            Assert.True(World.Type("500", "Dexterity", "Counter"));
            // Typing 500 with 10 unspent keeps 10 and empties the badge; the next + on Strength
            // has nothing to take, so it stays at 2.
            Assert.Equal("10", SkillsWindow.Counter("Dexterity"));
            Assert.Equal("0", SkillsWindow.Text("SkillsReworked_PointsBadge", "Text"));
            SkillsWindow.Click("Strength", "+");
            Assert.Equal("2", SkillsWindow.Counter("Strength"));

            // An emptied field reads as 0.
            Assert.True(World.Type("", "Dexterity", "Counter"));
            // Clearing the field counts as 0, which hands Dexterity's 10 back to the badge.
            Assert.Equal("0", SkillsWindow.Counter("Dexterity"));
            Assert.Equal("10", SkillsWindow.Text("SkillsReworked_PointsBadge", "Text"));
        }

        [Fact]
        public void PendingPointsStopAtLevel100AndAMaxedAttributeHidesItsControls()
        {
            Player player = TestWorld.NewCharacter();
            LevelProgressionService.SetLevel(player.GetSkills(), 100, 0f);
            // Level 100 leaves plenty of points, but Strength already at 98 can take only 2 more,
            // so both the third + and a typed 50 stop at 2.
            player.GetSkills().GetSkill(AttributeRegistry.GetSkillType(AttributeId.Strength)).m_level = 98f;
            World.OpenSkills();

            SkillsWindow.Click("Strength", "+");
            SkillsWindow.Click("Strength", "+");
            SkillsWindow.Click("Strength", "+");
            Assert.Equal("2", SkillsWindow.Counter("Strength"));
            Assert.True(World.Type("50", "Strength", "Counter"));
            Assert.Equal("2", SkillsWindow.Counter("Strength"));

            SkillsWindow.Click("Apply");
            SkillsWindow.Click("menu_yes");
            Assert.Equal(100f, SkillsWindow.Attribute(player, AttributeId.Strength));
            // Once Apply brings it to the cap of 100, the row hides its + and counter, while an
            // attribute below the cap keeps them.
            Assert.False(SkillsWindow.Shown("Strength", "+"));
            Assert.False(SkillsWindow.Shown("Strength", "Counter"));
            Assert.True(SkillsWindow.Shown("Dexterity", "+"));
        }

        [Fact]
        public void ApplyAsksThenYesRaisesTheAttributeAndEverySkillOfIt()
        {
            Player player = SkillsWindow.Open(level: 10);
            SkillsWindow.Click("Apply");
            // With nothing pending, Apply only shows a message and opens no question.
            Assert.Equal("You have not allocated any points.", _messages.Last());
            Assert.Null(World.Find(null, "SkillsReworked_ApplyDialog"));

            SkillsWindow.Click("Strength", "+");
            SkillsWindow.Click("Strength", "+");
            SkillsWindow.Click("Strength", "+");
            SkillsWindow.Click("Apply");
            Assert.StartsWith("Spend 3 point(s) on your attributes?", SkillsWindow.Text("SkillsReworked_ApplyDialog", "Text"));
            // The question only opens; until Yes the attribute stays at 0.
            Assert.Equal(0f, SkillsWindow.Attribute(player, AttributeId.Strength));

            // The list is rebuilt where the player was, with the groups as they were, not scrolled back to the top.
            SkillsWindow.Click("Strength", ">");
            SkillsWindow.Click("Dexterity", ">");
            // Two groups are expanded and the list scrolled to 0.4 before Yes, so the rebuilt list
            // must keep both; Knives being listed shows Dexterity stayed open.
            InventoryGui.instance.m_skillsDialog.skillListScrollRect.verticalNormalizedPosition = 0.4f;
            SkillsWindow.Click("menu_yes");
            // Two frames pass before the check, so the kept scroll place must last past the
            // rebuild, not just the moment of it.
            World.Tick(2);
            Assert.Equal(0.4f, InventoryGui.instance.m_skillsDialog.skillListScrollRect.verticalNormalizedPosition, 3);
            Assert.Contains("Knives", SkillsWindow.Rows());
            Assert.Null(World.Find(null, "SkillsReworked_ApplyDialog"));
            Assert.Equal(3f, SkillsWindow.Attribute(player, AttributeId.Strength));
            // Every Strength skill rises by the same 3 as the attribute, while Swords, outside the
            // group, stays at 0; the badge shows 12 - 3 = 9 and the button reads Rebirth again.
            Assert.All(new[] { "Clubs", "Axes", "Polearms", "Spears", "WoodCutting", "Pickaxes" }, s => Assert.Equal(3f, SkillsWindow.Level(player, s)));
            Assert.Equal(0f, SkillsWindow.Level(player, "Swords"));
            Assert.Equal("9", SkillsWindow.Text("SkillsReworked_PointsBadge", "Text"));
            Assert.Equal("0", SkillsWindow.Counter("Strength"));
            Assert.Equal("Rebirth", SkillsWindow.Text("Rebirth"));
        }

        [Fact]
        public void ResetClearsThePendingPointsWithoutAsking()
        {
            SkillsWindow.Open(level: 10);
            SkillsWindow.Click("Dexterity", "+");
            SkillsWindow.Click("Dexterity", "+");
            // Reset applies nothing and asks nothing: it hands the pending 2 back, so the badge is
            // 12 again, and no Rebirth question opens.
            SkillsWindow.Click("Reset");
            Assert.Equal("0", SkillsWindow.Counter("Dexterity"));
            Assert.Equal("12", SkillsWindow.Text("SkillsReworked_PointsBadge", "Text"));
            Assert.Equal("Rebirth", SkillsWindow.Text("Rebirth"));
            Assert.Null(World.Find(null, "SkillsReworked_RebirthDialog"));
        }

        // Rebirth cost modes: Levels lost per Rebirth = 2, 999 Coins by default.
        [Theory]
        [InlineData("true", "Both", 10, 1000, true, 8, 1, "Rebirth consumed 2 'Level' skill levels.|Rebirth consumed 999x Coins.|All attributes have been reset (Rebirth).")]
        [InlineData("true", "Both", 10, 998, false, 10, 998, "You need 999x Coins to perform a Rebirth.")]
        [InlineData("true", "Both", 1, 1000, false, 1, 1000, "You need at least 2 levels in 'Level' to perform a Rebirth.")]
        [InlineData("true", "LevelOnly", 2, 0, true, 0, 0, "Rebirth consumed 2 'Level' skill levels.|All attributes have been reset (Rebirth).")]
        [InlineData("true", "ItemOnly", 1, 999, true, 1, 0, "Rebirth consumed 999x Coins.|All attributes have been reset (Rebirth).")]
        [InlineData("true", "None", 10, 0, true, 10, 0, "All attributes have been reset (Rebirth).")]
        [InlineData("false", "Both", 10, 0, true, 10, 0, "All attributes have been reset (Rebirth).")]
        public void RebirthChargesTheCostModeOrRefusesAndResetsEveryAttribute(string costs, string mode, int level, int coins,
            bool done, int levelAfter, int coinsAfter, string messages)
        {
            // Each row sets whether costs apply and which; for example Both at Level 10 with 1000
            // coins ends at Level 8 and 1 coin, while 998 coins or Level 1 is refused with
            // everything kept.
            using (TestWorld.Setting("2 - Rebirth", "Enable Rebirth costs", costs))
            using (TestWorld.Setting("2 - Rebirth", "Rebirth cost mode", mode))
            {
                Player player = TestWorld.NewCharacter();
                LevelProgressionService.SetLevel(player.GetSkills(), level, 0f);
                // Dexterity at 1, applied to its skills, gives a state to reset: after a Rebirth
                // the attribute and Swords are 0, after a refusal both stay at 1.
                player.GetSkills().GetSkill(AttributeRegistry.GetSkillType(AttributeId.Dexterity)).m_level = 1f;
                AttributeApplyService.ApplyToLocalPlayer();
                if (coins > 0) World.Give(player, "Coins", coins);
                World.OpenSkills();

                SkillsWindow.Click("Rebirth");
                Assert.NotNull(World.Find(null, "SkillsReworked_RebirthDialog"));
                // Cleared after the question opens, so only the messages from Yes are compared, in
                // order, with the row's list.
                _messages.Clear();
                SkillsWindow.Click("menu_yes");

                Assert.Equal(messages.Split('|'), _messages);
                Assert.Null(World.Find(null, "SkillsReworked_RebirthDialog"));
                Assert.Equal(levelAfter, LevelSkillService.GetLevel(player));
                Assert.Equal(coinsAfter, player.GetInventory().CountItems("$item_coins"));
                Assert.Equal(done ? 0f : 1f, SkillsWindow.Attribute(player, AttributeId.Dexterity));
                Assert.Equal(done ? 0f : 1f, SkillsWindow.Level(player, "Swords"));
            }
        }

        [Fact]
        public void PrestigeAtLevel100TakesTheItemRaisesTheRankAndResetsLevelAndAttributes()
        {
            // One point is applied first, so the Prestige has an attribute and skills to reset.
            Player player = SkillsWindow.Open(level: 100);
            SkillsWindow.Click("Strength", "+");
            SkillsWindow.Click("Apply");
            SkillsWindow.Click("menu_yes");

            SkillsWindow.Click("Prestige");
            Assert.StartsWith("Prestige to rank 1?", SkillsWindow.Text("SkillsReworked_PrestigeDialog", "Text"));
            SkillsWindow.Click("menu_yes");
            // Without the trophy, Yes is refused with a message and the rank stays 0.
            Assert.Equal("You need 1x Fader trophy to prestige.", _messages.Last());
            Assert.Equal(0, PlayerProgressionStore.GetPrestigeRank(player));

            // With the trophy, Yes takes it, raises the rank to 1, sets Level, Strength and skills
            // such as Clubs back to 0, shows the rank on the prestige icon and hides the button.
            World.Give(player, "TrophyFader", 1);
            SkillsWindow.Click("Prestige");
            SkillsWindow.Click("menu_yes");
            Assert.Equal("Prestige 1 reached!", _messages.Last());
            Assert.Equal(1, PlayerProgressionStore.GetPrestigeRank(player));
            Assert.Equal(0, LevelSkillService.GetLevel(player));
            Assert.Equal(0f, SkillsWindow.Attribute(player, AttributeId.Strength));
            Assert.Equal(0f, SkillsWindow.Level(player, "Clubs"));
            Assert.Equal(0, player.GetInventory().CountItems("$item_trophy_fader"));
            Assert.Equal("1", SkillsWindow.Text("SkillsReworked_PrestigeIcon", "Text"));
            Assert.Null(World.Find(null, "Prestige"));
        }

        [Theory]
        [InlineData(99, 0, "You need at least Level 100 in 'Level' to prestige.")]
        [InlineData(100, 7, "You have already reached the maximum Prestige rank.")]
        public void PrestigeIsRefusedBelowTheLevelAndAtTheMaxRank(int level, int rank, string refusal)
        {
            // The window opens at Level 100 with the trophy, so the question is offered; only the
            // state changed under it decides the refusal.
            Player player = SkillsWindow.Open(level: 100);
            World.Give(player, "TrophyFader", 1);
            SkillsWindow.Click("Prestige");

            // The player's state changes while the confirmation is open: Yes refuses.
            LevelProgressionService.SetLevel(player.GetSkills(), level, 0f);
            PlayerProgressionStore.SetPrestigeRank(player, rank);
            SkillsWindow.Click("menu_yes");
            Assert.Equal(refusal, _messages.Last());
            Assert.Equal(rank, PlayerProgressionStore.GetPrestigeRank(player));
            Assert.Equal(1, player.GetInventory().CountItems("$item_trophy_fader"));
        }

        [Fact]
        public void TheSkillsButtonCarriesTheMarkerUntilTheWindowIsOpened()
        {
            Player player = SkillsWindow.Open();
            SkillsWindow.Click("Closebutton");
            // Twenty frames run before each check, so the marker has had time to update.
            World.Tick(20);
            Assert.Null(World.Find(null, "Info", "Skills", "SkillsReworked_Marker"));

            // A level-0 character has no marker; gaining levels gives points and the marker
            // appears, and opening the window clears it though the points stay unspent.
            LevelProgressionService.SetLevel(player.GetSkills(), 3, 0f);
            World.Tick(20);
            Assert.NotNull(World.Find(null, "Info", "Skills", "SkillsReworked_Marker"));

            SkillsWindow.Click("Info", "Skills");
            World.Tick(20);
            Assert.Null(World.Find(null, "Info", "Skills", "SkillsReworked_Marker"));
        }

        [Fact]
        public void GamepadSkipsCollapsedRowsTogglesWithAAndPlansWithTheDPadUnlessADialogIsOpen()
        {
            Player player = SkillsWindow.Open(level: 10);
            // Gamepad mode is shared by all tests, so finally switches it off even when an
            // assertion fails.
            ZInput.SetGamepad(true);
            try
            {
                // The first Down focuses Strength: only the focused row's + shows the pad hint,
                // and Apply shows its own.
                Press("JoyDPadDown");
                Assert.True(SkillsWindow.Shown("Strength", "+", "gamepad_hint"));
                Assert.False(SkillsWindow.Shown("Dexterity", "+", "gamepad_hint"));
                Assert.NotNull(World.Find(null, "Apply", "gamepad_hint"));

                // A expands the focused group; Right and Left change its pending points, here 1 +
                // 1 - 1 = 1.
                Press("JoyButtonA");
                Assert.Contains("Clubs", SkillsWindow.Rows());
                Press("JoyDPadRight");
                Press("JoyDPadRight");
                Press("JoyDPadLeft");
                Assert.Equal("1", SkillsWindow.Counter("Strength"));
                Press("JoyButtonA");

                // Collapsed Clubs..Wood Cutting are skipped: the next row down is Dexterity.
                Press("JoyDPadDown");
                Assert.True(SkillsWindow.Shown("Dexterity", "+", "gamepad_hint"));
                Assert.False(SkillsWindow.Shown("Strength", "+", "gamepad_hint"));

                // X asks to Apply; the question takes the pad: Back and the D-pad do not reach the
                // window behind it, Right moves to No and A answers.
                Press("JoyButtonX");
                Assert.NotNull(World.Find(null, "SkillsReworked_ApplyDialog"));
                Press("JoyBack");
                Press("JoyDPadRight");
                Press("JoyButtonA");
                // No closed the question; Knives not listed shows A did not reach Dexterity,
                // Dexterity's 0 shows Right did not, and Strength's 1 shows Back reset nothing.
                Assert.Null(World.Find(null, "SkillsReworked_ApplyDialog"));
                Assert.DoesNotContain("Knives", SkillsWindow.Rows());
                Assert.Equal("0", SkillsWindow.Counter("Dexterity"));
                Assert.Equal("1", SkillsWindow.Counter("Strength"));
                // Two frames pass after the question closes before the pad is used on the window
                // again; then Right reaches Dexterity.
                World.Tick(2);
                Press("JoyDPadRight");
                Assert.Equal("1", SkillsWindow.Counter("Dexterity"));

                // Back is the Reset/Rebirth button.
                Press("JoyBack");
                Assert.Equal("0", SkillsWindow.Counter("Dexterity"));
                Assert.Equal("0", SkillsWindow.Counter("Strength"));

                // Asked again, Yes is first: A spends the points.
                Press("JoyDPadRight");
                Press("JoyButtonX");
                Press("JoyButtonA");
                Assert.Equal(1f, SkillsWindow.Attribute(player, AttributeId.Dexterity));
            }
            finally
            {
                ZInput.SetGamepad(false);
            }
        }

        [Fact]
        public void ButtonLabelsFollowALanguageChange()
        {
            // Apply is clicked so the question's Yes and No exist while the language changes.
            Player player = SkillsWindow.Open(level: 10);
            SkillsWindow.Click("Strength", "+");
            SkillsWindow.Click("Apply");
            try
            {
                Localization.instance.SetLanguage("German");
                // The labels are checked after one frame, so they must update on their own without
                // the window being reopened.
                World.Tick();
                Assert.Equal("Übernehmen", SkillsWindow.Text("Apply"));
                Assert.Equal("Zurücksetzen", SkillsWindow.Text("Rebirth"));
                Assert.Equal("Ja", SkillsWindow.Text("menu_yes"));
                Assert.Equal("Nein", SkillsWindow.Text("menu_no"));

                // A button hidden during the change shows the new word once it appears.
                Localization.instance.SetLanguage("Russian");
                // The Prestige button is hidden at Level 10 when the language changes; after
                // raising to 100 and reopening, it must appear with the Russian word.
                LevelProgressionService.SetLevel(player.GetSkills(), 100, 0f);
                SkillsWindow.Click("Closebutton");
                SkillsWindow.Click("Info", "Skills");
                Assert.Equal("Возвышение", SkillsWindow.Text("Prestige"));
            }
            finally
            {
                // The language is shared by all tests, so English is restored even when an
                // assertion fails.
                Localization.instance.SetLanguage("English");
                World.Tick();
            }
            // Labels read English again, and a question opened afterwards does too; No closes it,
            // leaving the point unapplied.
            Assert.Equal("Apply", SkillsWindow.Text("Apply"));
            Assert.Equal("Prestige", SkillsWindow.Text("Prestige"));
            SkillsWindow.Click("Strength", "+");
            SkillsWindow.Click("Apply");
            Assert.Equal("Yes", SkillsWindow.Text("menu_yes"));
            SkillsWindow.Click("menu_no");
            World.Tick();
        }

        // Points = Level x 1 + milestones (every 10 Levels) x (2 + rank x 4), at most 100 per active attribute.
        [Theory]
        [InlineData(9, 0, "1", "9")]
        [InlineData(10, 0, "1", "12")]
        [InlineData(55, 2, "1", "105")]
        [InlineData(100, 0, "5", "400")]
        public void ThePointsBadgeCountsLevelsMilestonesAndPrestige(int level, int rank, string perLevel, string badge)
        {
            // Level 9 is 9 with no milestone; Level 55 at rank 2 is 55 + 5 × (2 + 2 × 4) = 105;
            // Level 100 at 5 per level is 500 + 10 × 2 = 520, cut to 400 by the cap of 100 for
            // each of four attributes.
            using (TestWorld.Setting("1 - General", "Attribute points per level", perLevel))
            {
                SkillsWindow.Open(level, rank);
                Assert.Equal(badge, SkillsWindow.Text("SkillsReworked_PointsBadge", "Text"));
            }
        }

        /// <summary>
        /// One frame runs after each press, so the game reads the input before the next step.
        /// </summary>
        private static void Press(string button)
        {
            ZInput.Press(button);
            World.Tick();
        }
    }
}
