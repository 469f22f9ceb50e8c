// The admin assignment editor in the skills window (issue 7): its layout, the draft made by dragging
// rows and the XP buttons, and the save through AttributeConfigWriter, through the window's own
// handlers, buttons and the console.
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using Jotunn.Managers;
using SkillsReworked.Bootstrap;
using SkillsReworked.Systems.Attributes;
using SkillsReworked.UI.SkillPanel;
using SkillsReworked.UI.SkillPanel.Admin;
using UnityEngine;
using Xunit;

namespace SkillsReworked.Tests
{
    /// <summary>
    /// xUnit builds a new instance for every test and disposes it afterwards, so the constructor
    /// and Dispose wrap each test in the editor's conditions and put them back after it.
    /// </summary>
    public class AdminEditorTests : IDisposable
    {
        /// <summary>
        /// These are the attribute lists that the drag and apply tests can rewrite. The constructor
        /// registers a restore for each one, and Dispose runs it.
        /// </summary>
        private static readonly string[] Lists =
        {
            "Attribute 1 - Skills", "Attribute 2 - Skills", "Attribute 3 - Skills", "Attribute 4 - Skills",
        };

        /// <summary>
        /// Every text MessageHud shows during one test, in the order shown. The tests read the last
        /// entry to check the editor's or the writer's answer.
        /// </summary>
        private readonly List<string> _messages = new List<string>();
        /// <summary>
        /// The delegate is kept in a field so Dispose can unsubscribe this same instance. A second
        /// lambda would be a different delegate and would leave this listener attached.
        /// </summary>
        private readonly Action<MessageHud.MessageType, string> _listener;
        /// <summary>
        /// Undo handles from TestWorld.Setting. Dispose runs them in reverse order of registration,
        /// so the change made last is undone first.
        /// </summary>
        private readonly List<IDisposable> _restore = new List<IDisposable>();
        /// <summary>
        /// A field initializer runs before the constructor body, so this holds the admin flag as it
        /// was before the constructor set it to true. Dispose writes it back.
        /// </summary>
        private readonly bool _admin = SynchronizationManager.Instance.PlayerIsAdmin;

        private static GameWorld World => TestWorld.World;

        // The editor's conditions: the setting, devcommands and debugmode; the lists come back after.
        public AdminEditorTests()
        {
            _listener = (type, text) => _messages.Add(text);
            MessageHud.MessageShown += _listener;
            // Each list is set to the value it already has. That leaves it unchanged at the start
            // but still adds a restore handle for whatever the test drafts and applies into it.
            foreach (string list in Lists) _restore.Add(TestWorld.Setting("8 - Attributes", list, TestWorld.Entry("8 - Attributes", list).GetSerializedValue()));
            // The Level XP list is fixed so the apply test can expect exactly
            // "Pickaxes,WoodCutting,Farming" after Farming is added.
            _restore.Add(TestWorld.Setting("4 - XP Scaling", "Skills granting Level XP on use", "Pickaxes,WoodCutting"));
            _restore.Add(TestWorld.Setting("10 - Admin", "Edit attribute assignment", "true"));
            // The writer refuses a non-admin, so the flag is forced on here; one writer case
            // clears it again.
            SynchronizationManager.Instance.PlayerIsAdmin = true;
            Cheats(true);
        }

        public void Dispose()
        {
            // Drops any draft a test left behind, including the one kept after a refused or failed
            // send, so it cannot carry into the next test.
            AdminAssignmentSession.Discard();
            Cheats(false);
            // The "disconnected" writer case sets ErrorDisconnected; this returns the connection
            // to Connected.
            ZNet.m_connectionStatus = ZNet.ConnectionStatus.Connected;
            SynchronizationManager.Instance.PlayerIsAdmin = _admin;
            _restore.Reverse();
            _restore.ForEach(r => r.Dispose());
            MessageHud.MessageShown -= _listener;
        }

        /// <summary>
        /// Both commands toggle, so each one runs only when the current state differs from the one
        /// wanted; running one unconditionally would flip a state that already matched. The tick
        /// lets the window react to the change.
        /// </summary>
        private static void Cheats(bool on)
        {
            if (Console.instance.IsCheatsEnabled() != on) Console.instance.TryRunCommand("devcommands");
            if (Player.m_debugMode != on) Console.instance.TryRunCommand("debugmode");
            World.Tick();
        }

        /// <summary>
        /// The target is a path of object names, for example "ListRoot", "Level" for the Level row
        /// under the list root. A refused drag fails the test and names the skill.
        /// </summary>
        private static void Drag(string skill, params string[] target) => Assert.True(World.Drag(new[] { skill }, target), "no drag " + skill);

        /// <summary>
        /// Read from the row's "name" text. The tests compare it with ChangedColor for edited rows
        /// and with a colour captured before any drag for untouched ones.
        /// </summary>
        private static Color NameColor(string row) => SkillsWindow.Row(row).transform.Find("name").GetComponent<TMPro.TMP_Text>().color;

        private static string Entry(string list) => TestWorld.Entry("8 - Attributes", list).GetSerializedValue();

        private static string LevelXpList => TestWorld.Entry("4 - XP Scaling", "Skills granting Level XP on use").GetSerializedValue();

        [Fact]
        public void EditorListsEveryAttributeWithItsSkillsThenNoAttributeAndSwapsTheButtons()
        {
            TestWorld.Entry("8 - Attributes", "Attribute 2 - Skills").SetSerializedValue("Knives,Bows,Dodge");
            SkillsWindow.Open(level: 10);

            string[] rows = SkillsWindow.Rows();
            Assert.Equal(new[] { "Level", "Strength", "Clubs", "Polearms", "Spears", "Axes", "Pickaxes", "Wood Cutting", "Dexterity", "Knives", "Bows", "Intelligence" },
                rows.Take(12));
            // Attributes 5 to 8 own no skills in these lists, so their four headers sit one after
            // another directly before the "No attribute" header.
            int header = Array.IndexOf(rows, "No attribute");
            Assert.Equal(new[] { "Attribute 5", "Attribute 6", "Attribute 7", "Attribute 8" }, rows.Skip(header - 4).Take(4));
            // Where keeps the order of the rows, so Swords, Crossbows and Sneak must follow the
            // header in that order. Swords and Crossbows are there because the new Attribute 2
            // list leaves them out.
            Assert.Equal(new[] { "Swords", "Crossbows", "Sneak" }, rows.Skip(header + 1).Where(r => r == "Swords" || r == "Crossbows" || r == "Sneak"));

            Assert.NotNull(World.Find(null, "SkillsReworked_AdminBar", "Discard"));
            Assert.NotNull(World.Find(null, "SkillsReworked_AdminBar", "Apply"));
            // In the editor the admin bar takes the place of the player's Apply and Rebirth
            // buttons and the points badge.
            Assert.False(SkillUiController.ApplyButton.gameObject.activeSelf);
            Assert.False(SkillUiController.RebirthButton.gameObject.activeSelf);
            Assert.Null(World.Find(null, "SkillsReworked_PointsBadge"));
            // Dodge cannot be resolved, so the bar reports it instead of listing it as a row.
            Assert.NotNull(World.Find(null, "SkillsReworked_AdminBar", "Not recognized: 'Dodge'"));
            // Attribute rows lose their "+" button. The XP toggle appears only on rows without an
            // attribute, so Knives, which is under Dexterity, has none.
            Assert.False(SkillsWindow.Shown("Strength", "+"));
            Assert.True(SkillsWindow.Shown("Swords", "XP"));
            Assert.False(SkillsWindow.Shown("Knives", "XP"));
        }

        [Fact]
        public void DraggingRowsAndTheXpButtonMakeADraftThatDiscardDrops()
        {
            SkillsWindow.Open();
            // This colour is captured before any draft so the later checks can tell "unchanged"
            // apart from ChangedColor.
            Color plain = NameColor("Swords");

            Drag("Swords", "Strength");
            string[] rows = SkillsWindow.Rows();
            // Swords is filed as the last row of the Strength group, directly above the Dexterity
            // header.
            Assert.Equal("Swords", rows[Array.IndexOf(rows, "Dexterity") - 1]);
            Assert.Equal(AdminRowDecorations.ChangedColor, NameColor("Swords"));
            Assert.Equal(plain, NameColor("Knives"));

            // Dropping on a skill row files into that row's group; on the Level row does nothing.
            Drag("Clubs", "Knives");
            // Dropping onto the Knives row files Clubs into Knives's group, which is Dexterity.
            Assert.Equal(AttributeId.Dexterity, AdminAssignmentSession.PendingAttributes[Skills.SkillType.Clubs]);
            Drag("Axes", "ListRoot", "Level");
            Assert.False(AdminAssignmentSession.IsAttributeChanged(Skills.SkillType.Axes));

            // Dropping onto the "No attribute" header takes Farming out of its attribute, and that
            // gives its row the XP button.
            Drag("Farming", "SkillsReworked_NoAttributeHeader");
            rows = SkillsWindow.Rows();
            Assert.True(Array.IndexOf(rows, "Farming") > Array.IndexOf(rows, "No attribute"));
            Assert.True(SkillsWindow.Shown("Farming", "XP"));
            SkillsWindow.Click("Farming", "XP");
            Assert.True(AdminAssignmentSession.GetEffectiveXp(Skills.SkillType.Farming));
            Assert.Equal(AdminRowDecorations.ChangedColor, SkillsWindow.Row("Farming").transform.Find("XP").GetComponentInChildren<UnityEngine.UI.Text>().color);
            // Four changes are counted: Swords, Clubs, Farming's attribute and Farming's XP flag.
            // Axes returned nothing because it was dropped on the Level row.
            Assert.Equal(4, AdminAssignmentSession.ChangeCount);

            SkillsWindow.Click("SkillsReworked_AdminBar", "Discard");
            Assert.Equal(0, AdminAssignmentSession.ChangeCount);
            rows = SkillsWindow.Rows();
            // Discard puts Swords back directly under the Dexterity header and removes Farming's
            // XP button again.
            Assert.Equal("Dexterity", rows[Array.IndexOf(rows, "Swords") - 1]);
            Assert.Equal(plain, NameColor("Swords"));
            Assert.False(SkillsWindow.Shown("Farming", "XP"));
        }

        [Fact]
        public void ApplyAsksThenYesRewritesTheListsSendsThemAndTheLevelsFollow()
        {
            Player player = TestWorld.NewCharacter();
            // Strength's own skill is set to 5, so the check after the apply can see which level
            // Swords takes on.
            player.GetSkills().GetSkill(AttributeRegistry.GetSkillType(AttributeId.Strength)).m_level = 5f;
            AttributeApplyService.ApplyToLocalPlayer();
            World.OpenSkills();
            Drag("Swords", "Strength");
            Drag("Farming", "SkillsReworked_NoAttributeHeader");
            SkillsWindow.Click("Farming", "XP");

            SkillsWindow.Click("SkillsReworked_AdminBar", "Apply");
            // Each change gets one line of the form "skill: old → new", with "–" meaning no
            // attribute. The XP flag gets its own line.
            Assert.Equal("Apply this assignment for every player?\n\nSwords: Dexterity → Strength\nFarming: Intelligence → –\nFarming: grants Level XP\n\n"
                + "Skills that newly join an attribute lose their current level for every player.", SkillsWindow.Text("SkillsReworked_AdminConfirm", "Text"));
            // Asking writes nothing: until Yes is pressed, Swords is still in the Attribute 2
            // list.
            Assert.Equal("Swords,Knives,Bows,Crossbows,Dodge,Sneak", Entry("Attribute 2 - Skills"));

            SkillsWindow.Click("menu_yes");
            Assert.Equal("Assignment applied and sent to all players.", _messages.Last());
            // The moved skills are appended to the end of their new lists, and Swords disappears
            // from the Dexterity list.
            Assert.Equal("Clubs,Axes,Polearms,Spears,WoodCutting,Pickaxes,Swords", Entry("Attribute 1 - Skills"));
            Assert.Equal("Knives,Bows,Crossbows,Dodge,Sneak", Entry("Attribute 2 - Skills"));
            Assert.Equal("BloodMagic,ElementalMagic,Crafting,Cooking,Fishing", Entry("Attribute 3 - Skills"));
            Assert.Equal("Pickaxes,WoodCutting,Farming", LevelXpList);
            Assert.Equal(0, AdminAssignmentSession.ChangeCount);
            // Swords now reads 5, the level of Strength's skill, and it is listed directly under
            // the Strength header.
            Assert.Equal(5f, SkillsWindow.Level(player, "Swords"));
            string[] rows = SkillsWindow.Rows();
            Assert.Equal("Swords", rows[Array.IndexOf(rows, "Strength") + 1]);
        }

        [Fact]
        public void ApplyWithNothingDraftedOpensNoQuestion()
        {
            SkillsWindow.Open();
            SkillsWindow.Click("SkillsReworked_AdminBar", "Apply");
            Assert.Equal("You have not changed anything.", _messages.Last());
            Assert.Null(World.Find(null, "SkillsReworked_AdminConfirm"));
        }

        [Fact]
        public void TheQuestionListsAtMostEightChanges()
        {
            SkillsWindow.Open();
            // These are ten attribute changes. The question shows eight lines with an arrow and
            // folds the remaining 10 − 8 = 2 into one line.
            foreach (string skill in new[] { "Clubs", "Axes", "Polearms", "Spears", "Knives", "Bows", "Sneak", "Run", "Jump", "Swim" })
                Drag(skill, "SkillsReworked_NoAttributeHeader");
            SkillsWindow.Click("SkillsReworked_AdminBar", "Apply");
            string[] lines = SkillsWindow.Text("SkillsReworked_AdminConfirm", "Text").Split('\n');
            Assert.Equal(8, lines.Count(l => l.Contains(" → ")));
            Assert.Contains("… and 2 more", lines);
        }

        // The writer refuses a non-admin, answers "nothing changed" when the config already says so,
        // and puts the values and the draft back when the send fails.
        [Theory]
        [InlineData("not admin", "Only server admins can change the assignment.", 1)]
        [InlineData("disconnected", "Could not send the assignment to the server — nothing was changed. See the log.", 1)]
        [InlineData("already", "Nothing to change: the config already says so.", 0)]
        public void TheWriterRefusesANonAdminAnswersNothingChangedAndRollsBackAFailedSend(string state, string message, int draftAfter)
        {
            SkillsWindow.Open();
            Drag("Swords", "Strength");
            // The lists are read after the drag, which shows that dragging alone leaves the config
            // as it was.
            string strength = Entry("Attribute 1 - Skills"), dexterity = Entry("Attribute 2 - Skills");
            if (state == "not admin") SynchronizationManager.Instance.PlayerIsAdmin = false;
            if (state == "disconnected") ZNet.m_connectionStatus = ZNet.ConnectionStatus.ErrorDisconnected;
            if (state == "already")
            {
                // The config is made to say what the draft says, so the writer finds nothing to
                // write. Here the draft is cleared, while after either refusal its one change is
                // kept.
                TestWorld.Entry("8 - Attributes", "Attribute 1 - Skills").SetSerializedValue(strength += ",Swords");
                TestWorld.Entry("8 - Attributes", "Attribute 2 - Skills").SetSerializedValue(dexterity = "Knives,Bows");
            }

            SkillsWindow.Click("SkillsReworked_AdminBar", "Apply");
            SkillsWindow.Click("menu_yes");

            Assert.Equal(message, _messages.Last());
            Assert.Equal(strength, Entry("Attribute 1 - Skills"));
            Assert.Equal(dexterity, Entry("Attribute 2 - Skills"));
            Assert.Equal(draftAfter, AdminAssignmentSession.ChangeCount);
            // In every case the question closes and the editor stays open.
            Assert.Null(World.Find(null, "SkillsReworked_AdminConfirm"));
            Assert.NotNull(World.Find(null, "SkillsReworked_AdminBar"));
        }

        [Theory]
        [InlineData("debugmode")]
        [InlineData("devcommands")]
        public void LosingAGameCommandWhileEditingDropsTheDraftAndGivesBackThePlayersWindow(string command)
        {
            SkillsWindow.Open(level: 10);
            Drag("Swords", "Strength");
            // The constructor turned both commands on, so running one of them here turns it off.
            Console.instance.TryRunCommand(command);
            World.Tick();

            Assert.Equal(0, AdminAssignmentSession.ChangeCount);
            Assert.Null(World.Find(null, "SkillsReworked_AdminBar"));
            Assert.Equal("Rebirth", SkillsWindow.Text("Rebirth"));
            // With the editor gone, the player's window returns with its Rebirth button, its
            // points badge, its "+" buttons and no "No attribute" group.
            Assert.Equal("12", SkillsWindow.Text("SkillsReworked_PointsBadge", "Text"));
            Assert.True(SkillsWindow.Shown("Strength", "+"));
            Assert.DoesNotContain("No attribute", SkillsWindow.Rows());
        }
    }
}
