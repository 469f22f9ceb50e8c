/*
 * A console cheat that sets a player's prestige rank. It requires prestige to be enabled and a
 * rank that parses. The rank is clamped to 0 through MaxPrestigeRank, and the target is found by
 * name among loaded players, or is the local player by default. The rank is written through
 * PlayerProgressionStore and read back for the message. The skill panel is refreshed only when the
 * local player changed.
 */
using System.Linq;
using SeldaTra.Commands;
using SkillsReworked.Bootstrap;
using SkillsReworked.Persistence;
using SkillsReworked.Systems.Attributes;
using SkillsReworked.UI.SkillPanel;
using UnityEngine;

namespace SkillsReworked.Commands
{
    /// <summary>
    /// Console command to set a player's prestige rank.<br/>
    /// Usage: sr_setprestige &lt;rank&gt; [playername]<br/>
    /// Examples:<br/>
    /// &nbsp;&nbsp;sr_setprestige 3              -> sets local player to prestige 3<br/>
    /// &nbsp;&nbsp;sr_setprestige 2 Alice        -> sets player 'Alice' to prestige 2<br/>
    /// &nbsp;&nbsp;sr_setprestige 5 "My Char"    -> player name with spaces
    /// </summary>
    public class SetPrestigeCommand : ModCommand
    {
        public override string Name => "sr_setprestige";
        public override bool IsCheat => true;
        public override string Help =>
            "Sets the prestige rank of a player.\n" +
            "Usage: sr_setprestige <rank> [playername]\n" +
            "Examples:\n" +
            "  sr_setprestige 3              -> sets local player to prestige 3\n" +
            "  sr_setprestige 2 Alice        -> sets player 'Alice' to prestige 2\n" +
            "  sr_setprestige 5 \"My Char\"   -> player name with spaces";

        public override void Run(CommandInput input) => Run(input.Args);

        private void Run(string[] args)
        {
            var prestigeEnabled = ModConfig.PrestigeEnabled;
            // Nothing is parsed while prestige is off.
            if (!prestigeEnabled)
            {
                Console.instance.Print("[SkillsReworked] Prestige is disabled in the configuration.");
                return;
            }

            if (args == null || args.Length < 1)
            {
                PrintUsage();
                return;
            }

            // A non-numeric rank prints the usage and stops.
            if (!int.TryParse(args[0], out var rank))
            {
                Console.instance.Print($"[SkillsReworked] Invalid rank: {args[0]}");
                PrintUsage();
                return;
            }

            // Out-of-range ranks are clamped, not rejected: -2 becomes 0, and anything above
            // MaxPrestigeRank becomes that maximum.
            rank = Mathf.Clamp(rank, 0, AttributePointService.MaxPrestigeRank);

            Player player;
            // With only a rank given, the local player is the target.
            if (args.Length == 1)
            {
                player = Player.m_localPlayer;
                if (player == null)
                {
                    Console.instance.Print("[SkillsReworked] Local player not found.");
                    return;
                }
            }
            else
            {
                // All arguments after the rank are joined with single spaces, trimmed and
                // lowercased, so the match ignores case but not spelling. Quote characters are not
                // removed here.
                var searchName = string.Join(" ", args.Skip(1)).Trim().ToLowerInvariant();
                // Only players loaded in this client's scene can be found, and with duplicate
                // names the first match wins.
                var players = Object.FindObjectsByType<Player>(FindObjectsSortMode.None);
                player = players.FirstOrDefault(p => p != null && p.GetPlayerName().Trim().ToLowerInvariant() == searchName);
                if (player == null)
                {
                    Console.instance.Print($"[SkillsReworked] Player '{string.Join(" ", args.Skip(1))}' not found.");
                    return;
                }
            }

            var oldRank = PlayerProgressionStore.GetPrestigeRank(player);
            PlayerProgressionStore.SetPrestigeRank(player, rank);
            // Read back after setting, so the message shows what the store actually holds.
            var newRank = PlayerProgressionStore.GetPrestigeRank(player);

            var playerName = player.GetPlayerName();
            Console.instance.Print($"[SkillsReworked] Set prestige for '{playerName}' from {oldRank} to {newRank}.");

            // Only the local player's skill panel is refreshed here.
            if (player == Player.m_localPlayer)
            {
                SkillUiController.RefreshAfterProgressionChange(player);
            }
        }

        private void PrintUsage()
        {
            Console.instance.Print("Usage: sr_setprestige <rank> [playername]");
            Console.instance.Print("Example:  sr_setprestige 3");
            Console.instance.Print("          sr_setprestige 2 Alice");
            Console.instance.Print("          sr_setprestige 5 \"My Char\"");
        }
    }
}
