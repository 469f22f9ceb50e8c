/*
 * Starts the shared world and checks what the plug-in sets up on load: its config sections and
 * their file, its own skills and the Level skill, two console commands, and the exact set of game
 * methods its Harmony patches cover.
 */
using System.Linq;
using HarmonyLib;
using SkillsReworked.Bootstrap;
using Xunit;

namespace SkillsReworked.Tests
{
    public class StartTests
    {
        [Fact]
        public void AwakeBindsConfigRegistersSkillsAndCommandsAndAppliesEveryPatch()
        {
            var world = TestWorld.World;

            // Section names carry a number prefix, as "8 - Attributes"; only the part after the
            // dash is kept, and duplicates are dropped.
            string[] sections = TestWorld.Config.Select(e => e.Key.Section.Split(" - ").Last()).Distinct().OrderBy(s => s).ToArray();
            Assert.Equal(new[] { "Admin", "Attributes", "Boss Progress", "Character Migration", "General", "Groups", "HUD", "Prestige", "Rebirth", "XP Scaling" }, sections);
            string file = System.IO.File.ReadAllText(TestWorld.Config.ConfigFilePath);
            // Each bound entry must also be written to the config file as "key = ", not only held
            // in memory.
            Assert.All(TestWorld.Config, e => Assert.Contains(e.Key.Key + " = ", file));
            Assert.Equal(16, TestWorld.Config.Count(e => e.Key.Section.EndsWith("Attributes")));

            Assert.Equal(9, OwnSkills.All.Count);
            Assert.NotNull(world.LocalPlayer.GetSkills().GetSkillDef(SkillsReworkedPlugin.LevelSkillType));

            Assert.Contains("sr_skills", Terminal.commands.Keys);
            Assert.Contains("sr_setprestige", Terminal.commands.Keys);

            // Only patches owned by the plug-in's GUID count; both lists are sorted, so a missing
            // or extra patch fails the compare.
            string[] patched = Harmony.GetAllPatchedMethods()
                .Where(m => Harmony.GetPatchInfo(m).Owners.Contains(SkillsReworkedPlugin.PluginGUID))
                .Select(m => m.DeclaringType.Name + "." + m.Name).OrderBy(n => n).ToArray();
            Assert.Equal(new[]
            {
                "Character.Awake", "Character.Damage", "Character.OnDeath", "Character.RPC_Damage", "InventoryGui.Show",
                "Player.Awake", "Player.Load", "Player.OnSpawned", "Player.Save", "Skills.CheatRaiseSkill", "Skills.CheatResetSkill",
                "Skills.GetSkillList", "Skills.OnDeath", "Skills.RaiseSkill", "SkillsDialog.SelectFirstEntry", "SkillsDialog.Setup",
                "SkillsDialog.Update", "Terminal.InitTerminal", "Hud.OnDestroy", "Hud.Update", "ZNet.Awake",
            }.OrderBy(n => n).ToArray(), patched);
        }
    }
}
