// Level XP as a player meets it: kills (biome scaling, bosses), the party share, skill use, the
// loss on death and the XP bar on the HUD, all through the game's own calls and the plug-in's patches.
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using SkillsReworked.Systems.Progression;
using UnityEngine;
using Xunit;

namespace SkillsReworked.Tests
{
    public class LevelXpTests
    {
        private const string Scaling = "4 - XP Scaling", Groups = "3 - Groups", Hud = "9 - HUD";
        private static GameWorld World => TestWorld.World;

        private static Skills.Skill Level(Player player) => LevelSkillService.GetSkill(player);

        private static Player At(Player player, int level, float accumulator = 0f)
        {
            LevelProgressionService.SetLevel(player.GetSkills(), level, accumulator);
            return player;
        }

        // The player hits a creature of the biome to death; returns the XP the Level gained.
        private static float Kill(Player killer, Heightmap.Biome biome, float health, string bossKey = null, Player watched = null)
        {
            watched ??= killer;
            float before = Level(watched).m_accumulator;
            World.Hit(killer, World.SpawnCreature("Boar", biome, health, bossKey), health * 2f);
            return Level(watched).m_accumulator - before;
        }

        private static List<string> Messages(Action action)
        {
            var shown = new List<string>();
            Action<MessageHud.MessageType, string> record = (type, text) => shown.Add(text);
            MessageHud.MessageShown += record;
            try { action(); }
            finally { MessageHud.MessageShown -= record; }
            return shown;
        }

        private static GameObject Bar() => World.Find(global::Hud.instance.gameObject, "SkillsReworked_LevelXpBar");
        private static string BarText() => GameWorld.Label(Bar().GetComponentInChildren<UnityEngine.UI.Text>().gameObject);

        [Fact]
        public void KillingACreaturePaysFullXpBelowTheBiomeOptimumAndLessAboveIt()
        {
            Player me = At(TestWorld.NewCharacter(), 10);
            // 100 health: 100 x 0.1 + 5 = 15, times the Level skill's step 0.1 = 1.5 XP;
            // Level 10 is under the Meadows optimum (15).
            Assert.Equal(1.5f, Kill(me, Heightmap.Biome.Meadows, 100f), 3);
            Assert.Equal(10f, Level(me).m_level);
        }

        [Theory]
        [InlineData(1, 1.5f)]   // finished off by a hit with no attacker: the stored player hit counts
        [InlineData(3700, 0f)]  // that hit is over two minutes old: nobody is credited
        public void TheLastPlayerHitStoredOnTheCreatureCreditsTheKillWhileRecent(int framesBetween, float xp)
        {
            Player me = At(TestWorld.NewCharacter(), 10);
            Character boar = World.SpawnCreature("Boar", Heightmap.Biome.Meadows, 100f);
            World.Hit(me, boar, 50f);
            World.Tick(framesBetween);
            boar.Damage(new HitData { m_damage = 100f });
            Assert.Equal(xp, Level(me).m_accumulator, 3);
        }

        [Theory]
        [InlineData(55, "0.05", "20", 1f)]      // at the optimum: full
        [InlineData(56, "0.05", "20", 0.9525f)] // one level over: 1/20 of the way down
        [InlineData(75, "0.05", "20", 0.05f)]   // span reached: the minimum
        [InlineData(56, "0.01", "1", 0.01f)]    // the smallest span and minimum
        public void BiomeScalingFallsLinearlyToTheMinimum(int level, string minFactor, string span, float factor)
        {
            using var min = TestWorld.Setting(Scaling, "XP minimum factor", minFactor);
            using var over = TestWorld.Setting(Scaling, "XP levels above optimal until minimum", span);
            Player me = At(TestWorld.NewCharacter(), level);
            Assert.Equal(1.5f * factor, Kill(me, Heightmap.Biome.Plains, 100f), 3);
        }

        [Fact]
        public void ABossPaysItsMultiplierOnTheFirstKillOnlyForEachPlayer()
        {
            // 10 health: (1 + 5) x the step 0.1 = 0.6 XP, x5 for the boss; Level 30 is under the
            // Deep North optimum.
            Player me = At(TestWorld.NewCharacter(), 30);
            Assert.Equal(3f, Kill(me, Heightmap.Biome.DeepNorth, 10f, "defeated_a"), 3);
            Assert.Equal(0.6f, Kill(me, Heightmap.Biome.DeepNorth, 10f, "defeated_a"), 3);
            Assert.Equal(3f, Kill(me, Heightmap.Biome.DeepNorth, 10f, "defeated_b"), 3);

            // Remembered with the character: after logging in again the boss still pays 0.6.
            me = World.Relog();
            Assert.Equal(0.6f, Kill(me, Heightmap.Biome.DeepNorth, 10f, "defeated_a"), 3);

            // Another character's first kill of that boss pays the multiplier again.
            Player other = At(TestWorld.NewCharacter("Other"), 30);
            Assert.Equal(3f, Kill(other, Heightmap.Biome.DeepNorth, 10f, "defeated_a"), 3);

            using (TestWorld.Setting(Scaling, "Boss XP multiplier: first kill only", "false"))
                Assert.Equal(3f, Kill(other, Heightmap.Biome.DeepNorth, 10f, "defeated_a"), 3);
        }

        [Fact]
        public void APartyMateNearTheKillGetsTheShareAndOneFarAwayNothing()
        {
            Player me = At(TestWorld.NewCharacter(), 30);
            Player near = At(World.AddPeerPlayer("Near", me.transform.position + new Vector3(10f, 0f, 0f)), 30);
            Player far = At(World.AddPeerPlayer("Far", me.transform.position + new Vector3(80f, 0f, 0f)), 30);
            foreach (Player p in new[] { me, near, far }) p.m_nview.GetZDO().Set("SocialSystem_PartyId", 7);

            float nearBefore = Level(near).m_accumulator;
            Assert.Equal(1.5f, Kill(me, Heightmap.Biome.DeepNorth, 100f), 3);
            Assert.Equal(0.45f, Level(near).m_accumulator - nearBefore, 3);
            Assert.Equal(0f, Level(far).m_accumulator);

            // The mate's kill pays the mate in full and the host player the share.
            Assert.Equal(0.45f, Kill(near, Heightmap.Biome.DeepNorth, 100f, watched: me), 3);
        }

        [Theory]
        [InlineData(50f, "50", "0.3", 7, false, 0.45f)] // on the radius still shares
        [InlineData(51f, "50", "0.3", 7, false, 0f)]   // outside the radius
        [InlineData(10f, "0", "0.3", 7, false, 0f)]    // radius 0: sharing off
        [InlineData(10f, "50", "0", 7, false, 0f)]     // factor 0: sharing off
        [InlineData(10f, "50", "0.3", 8, false, 0f)]   // another party
        [InlineData(10f, "50", "0.3", 0, true, 0.45f)]  // the same Groups group
        public void TheShareNeedsTheSamePartyOrGroupWithinTheRadius(float distance, string radius, string factor, int mateParty, bool group, float share)
        {
            using var r = TestWorld.Setting(Groups, "GroupShareRadius", radius);
            using var f = TestWorld.Setting(Groups, "GroupShareFactor", factor);
            Player me = At(TestWorld.NewCharacter(), 30);
            Player mate = At(World.AddPeerPlayer("Mate", me.transform.position + new Vector3(0f, 0f, distance)), 30);
            me.m_nview.GetZDO().Set("SocialSystem_PartyId", group ? 0 : 7);
            mate.m_nview.GetZDO().Set("SocialSystem_PartyId", mateParty);
            if (group) global::Groups.API.Members.AddRange(new[] { "Tester", "Mate" }.Select(n => new global::Groups.PlayerReference { name = n }));

            Assert.Equal(share, Kill(me, Heightmap.Biome.DeepNorth, 100f, watched: mate), 3);
        }

        [Fact]
        public void MiningRaisesTheLevelAndAnAttributeSkillDoesNotRiseByUse()
        {
            Player me = TestWorld.NewCharacter();
            // A hundred hits worth 1 each, x0.1 (skill use) x0.1 (the Level's step): one XP, Level 0 -> 1.
            for (int i = 0; i < 100; i++) me.RaiseSkill(Skills.SkillType.Pickaxes);
            Assert.Equal(1f, Level(me).m_level);
            Assert.Equal(0f, me.GetSkills().GetSkillLevel(Skills.SkillType.Pickaxes));

            for (int i = 0; i < 30; i++) me.RaiseSkill(Skills.SkillType.Swords);
            Assert.Equal(0f, me.GetSkills().GetSkillLevel(Skills.SkillType.Swords));
            Assert.Equal(1f, Level(me).m_level);
            Assert.Equal(0f, Level(me).m_accumulator, 3);
        }

        [Fact]
        public void AnUnassignedSkillRisesAsInTheGameAndGivesLevelXpWhenListed()
        {
            using var attr = TestWorld.Setting("8 - Attributes", "Attribute 4 - Skills", "Unarmed,Blocking,Jump,Swim,Ride");
            using var list = TestWorld.Setting(Scaling, "Skills granting Level XP on use", "Run");
            Player me = TestWorld.NewCharacter();
            me.RaiseSkill(Skills.SkillType.Run, 2f);
            Assert.Equal(1f, me.GetSkills().GetSkillLevel(Skills.SkillType.Run));
            Assert.Equal(0.02f, Level(me).m_accumulator, 3); // 2 x0.1 x the step 0.1

            // Off the list (factor 0 too): the skill still rises, the Level gets nothing.
            using var none = TestWorld.Setting(Scaling, "Skill use XP factor", "0");
            me.RaiseSkill(Skills.SkillType.Run, 1f);
            Assert.Equal(0.02f, Level(me).m_accumulator, 3);
        }

        [Fact]
        public void NothingIsGainedWhileTheMigrationIsPendingAndTheBarFollowsItsEnd()
        {
            Player me = TestWorld.NewCharacter();
            me.GetSkills().GetSkill(Skills.SkillType.Swords).m_level = 5f;
            me = World.Relog();
            Assert.True(Systems.Migration.MigrationService.IsPending);

            for (int i = 0; i < 20; i++) me.RaiseSkill(Skills.SkillType.Pickaxes);
            Assert.Equal(0f, Level(me).m_level);
            Assert.Equal(0f, Level(me).m_accumulator);

            Assert.True(World.Click(null, "Convert my character"));
            Assert.False(Systems.Migration.MigrationService.IsPending);
            Assert.StartsWith($"Level {LevelSkillService.GetLevel(me)} ", BarText());
            Assert.True(LevelSkillService.GetLevel(me) >= 1);
        }

        [Fact]
        public void DyingCostsAPartOfALevelUnassignedSkillsAsInTheGameAndSparesAttributeSkills()
        {
            using var attr = TestWorld.Setting("8 - Attributes", "Attribute 4 - Skills", "Unarmed,Blocking,Jump,Swim,Ride");
            Player me = TestWorld.NewCharacter();
            At(me, 25, 0.12f * LevelXpCalculator.GetRequirementForLevel(25));
            me.GetSkills().GetSkill(Skills.SkillType.Run).m_level = 20f;
            me.GetSkills().GetSkill(Skills.SkillType.Swords).m_level = 5f;

            List<string> shown = Messages(() => World.Die(me));

            Assert.Contains("You lost 25% of a Level on death.", shown);
            // The setting's own example: Level 25 with 12% and a 25% loss gives Level 24 with 87%.
            Assert.Equal(24f, Level(me).m_level);
            Assert.Equal(0.87f, LevelSkillService.GetCurrentLevelFraction(me), 3);
            Assert.Equal(15f, me.GetSkills().GetSkillLevel(Skills.SkillType.Run));
            Assert.Equal(5f, me.GetSkills().GetSkillLevel(Skills.SkillType.Swords));
            Assert.Equal("Level 24  87%", BarText());
        }

        [Theory]
        [InlineData(5, 0.5f, "0.25", 5, 0.25f)] // the loss fits in the progress
        [InlineData(3, 0f, "1", 2, 0f)]        // a whole level with no progress: start of the level below
        [InlineData(0, 0.1f, "0.25", 0, 0f)]   // Level 0: only the progress goes
        [InlineData(3, 0.4f, "0", 3, 0.4f)]    // no loss, no message
        public void TheDeathLossDropsALevelOnlyWhenTheProgressIsSmaller(int level, float progress, string loss, int newLevel, float newProgress)
        {
            using var l = TestWorld.Setting("1 - General", "Death XP loss", loss);
            Player me = At(TestWorld.NewCharacter(), level, progress * LevelXpCalculator.GetRequirementForLevel(level));
            List<string> shown = Messages(() => World.Die(me));
            Assert.Equal(newLevel, Level(me).m_level);
            Assert.Equal(newProgress, LevelSkillService.GetCurrentLevelFraction(me), 3);
            Assert.Equal(loss != "0", shown.Any(m => m.Contains("of a Level on death")));
        }

        [Fact]
        public void TheXpBarSitsUnderTheHealthBarFollowsTheLevelAndHidesWhenSwitchedOff()
        {
            using var x = TestWorld.Setting(Hud, "XP bar offset X", "-30");
            using var y = TestWorld.Setting(Hud, "XP bar offset Y", "-70");
            using var w = TestWorld.Setting(Hud, "XP bar width", "400");
            using var h = TestWorld.Setting(Hud, "XP bar height", "50");
            Player me = At(TestWorld.NewCharacter(), 10);
            World.Tick();

            var bar = (RectTransform)Bar().transform;
            RectTransform health = global::Hud.instance.m_healthPanel;
            Assert.Same(health.parent, bar.parent);
            Assert.Equal(health.anchoredPosition + new Vector2(-30f, -70f), bar.anchoredPosition);
            Assert.Equal(new Vector2(400f, 50f), bar.sizeDelta);
            var label = bar.GetComponentInChildren<UnityEngine.UI.Text>();
            Assert.Equal(28, label.fontSize); // 14 at the default height 25, scaled with the height
            Assert.Equal("Level 10  0%", label.text);

            Kill(me, Heightmap.Biome.Meadows, 100f); // 1.5 of 18.74
            Assert.Equal("Level 10  8%", BarText());
            Assert.Equal(1.5f / 18.74f * 400f, ((RectTransform)bar.Find("Fill")).sizeDelta.x, 0);

            using (TestWorld.Setting(Hud, "Show XP bar", "false"))
            {
                World.Tick();
                Assert.Null(Bar());
            }
            World.Tick();
            Assert.NotNull(Bar());
        }

        [Fact]
        public void TheBarLetsGoOfADestroyedHudAndComesBackOnTheNextOne()
        {
            TestWorld.NewCharacter();
            GameObject old = Bar();
            Assert.NotNull(old);

            UnityEngine.Object.Destroy(global::Hud.instance.gameObject);
            Assert.True(old == null);
            new GameObject("hud").AddComponent<global::Hud>();
            World.Tick();

            Assert.NotNull(Bar());
            Assert.Equal("Level 0  0%", BarText());
        }
    }
}
