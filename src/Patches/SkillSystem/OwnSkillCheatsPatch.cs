/*
 * Harmony patches that make the raiseskill and resetskill console commands work with this mod's
 * own skills, and that add those skills to the commands' tab completion. The cheat prefixes act
 * only when OwnSkills.TryFind recognises the name; any other name falls through to the game's own
 * handling.
 */
using System;
using System.Linq;
using HarmonyLib;
using SkillsReworked.Bootstrap;
using SkillsReworked.Systems.Attributes;
using SkillsReworked.Systems.Progression;
using SkillsReworked.UI.LevelHud;
using SkillsReworked.UI.SkillPanel;
using UnityEngine;

namespace SkillsReworked.Patches.SkillSystem
{
    // `raiseskill <identifier> <delta>` and `resetskill <identifier>` for the skills we
    // added. Vanilla's Skills.CheatRaiseSkill/CheatResetSkill look the skill up in their
    // own name->type dictionary and return null for ours, so without these prefixes the
    // console rejects our identifiers even though every GetSkill/RaiseSkill call works.
    [HarmonyPatch]
    public static class OwnSkillCheatsPatch
    {
        // Priority(800): runs ahead of prefixes at the default priority, so calls with
        // our identifiers are handled here (only the signature prefixes, at 900, come first).
        [HarmonyPatch(typeof(Skills), nameof(Skills.CheatRaiseSkill))]
        [HarmonyPrefix]
        [HarmonyPriority(800)]
        private static bool Raise(Skills __instance, string name, float value)
        {
            // Names that are not ours return true, so the game's own command, or other prefixes,
            // handle them.
            if (!OwnSkills.TryFind(name, out var entry)) { return true; }

            var skill = __instance.GetSkill(entry.Type);
            // The level stays within 0..100: 95 + 10 gives 100, and 5 − 20 gives 0.
            skill.m_level = Mathf.Clamp(skill.m_level + value, 0f, 100f);

            string shownName = OwnSkills.ShownName(entry.Type);
            // The on-screen message shows the level cast to int (42.7 shows as 42), while the
            // console line prints the full float.
            __instance.m_player.Message(
                MessageHud.MessageType.TopLeft,
                $"Skill increased {shownName}: {(int)skill.m_level}",
                0,
                skill.m_info?.m_icon,
                false);
            Console.instance.Print($"Skill {shownName} = {skill.m_level}");
            // Returning false skips the game's method. Postfixes on it, such as
            // SkillsCheatRaiseSkillPatch, still run.
            return false;
        }

        // Priority(800) matches Raise.
        [HarmonyPatch(typeof(Skills), nameof(Skills.CheatResetSkill))]
        [HarmonyPrefix]
        [HarmonyPriority(800)]
        private static bool Reset(Skills __instance, string name)
        {
            if (!OwnSkills.TryFind(name, out var entry)) { return true; }

            // Our skill is reset through the game's ResetSkill using our own type.
            __instance.ResetSkill(entry.Type);
            Console.instance.Print($"Skill {OwnSkills.ShownName(entry.Type)} reset");
            return false;
        }
    }

    // Adds our skills to the tab completion of both console commands.
    [HarmonyPatch(typeof(Terminal), nameof(Terminal.InitTerminal))]
    public static class OwnSkillTabOptionsPatch
    {
        private static void Prefix(out bool __state)
        {
            // Records whether the terminal was already set up before this call.
            __state = Terminal.m_terminalInitialized;
        }

        // Only the call that initialises the terminal wraps the fetchers; they
        // live on the command objects.
        [HarmonyPriority(200)]
        private static void Postfix(bool __state)
        {
            // Only the call that did the setup wraps the fetchers; without this check, later calls
            // would wrap the already wrapped fetchers again.
            if (__state) { return; }
            Wrap("raiseskill");
            Wrap("resetskill");
        }

        private static void Wrap(string commandName)
        {
            // A missing command, or a command with no fetcher, is left unchanged.
            if (!Terminal.commands.TryGetValue(commandName, out var command)) { return; }

            var original = command.m_tabOptionsFetcher;
            if (original == null) { return; }

            // The original fetcher is called each time completion is requested, and
            // OwnSkillNames.TabOptions combines its result with our identifier and name-token
            // pairs.
            command.m_tabOptionsFetcher = () => OwnSkillNames.TabOptions(
                original(),
                OwnSkills.All.Select(e => (e.Identifier, e.NameToken)));
        }
    }
}
