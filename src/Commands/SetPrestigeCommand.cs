using System.Linq;
using Jotunn.Entities;
using SkillsReworked.Bootstrap;
using SkillsReworked.Persistence;
using SkillsReworked.Systems.Attributes;
using SkillsReworked.UI.SkillPanel;
using UnityEngine;

namespace SkillsReworked.Commands;

public class SetPrestigeCommand : ConsoleCommand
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

    public override void Run(string[] args)
    {
        if (!ModConfig.PrestigeEnabled)
        {
            Console.instance.Print("[SkillsReworked] Prestige is disabled in the configuration.");
            return;
        }

        if (args == null || args.Length < 1)
        {
            PrintUsage();
            return;
        }

        if (!int.TryParse(args[0], out int rank))
        {
            Console.instance.Print("[SkillsReworked] Invalid rank: " + args[0]);
            PrintUsage();
            return;
        }

        // Out-of-range ranks are clamped instead of rejected; example: -1 becomes 0.
        rank = Mathf.Clamp(rank, 0, AttributePointService.MaxPrestigeRank);

        Player target;

        if (args.Length == 1)
        {
            target = Player.m_localPlayer;

            if (target == null)
            {
                Console.instance.Print("[SkillsReworked] Local player not found.");
                return;
            }
        }
        else
        {
            // The console splits on spaces, so the remaining args are joined to rebuild names with
            // spaces; matching ignores case, surrounding quotes and surrounding spaces.
            string searchName = string.Join(" ", args.Skip(1)).Trim().Trim('"').Trim().ToLowerInvariant();

            // Only Player objects in this scene are searched, so players out of range are not
            // found.
            Player[] players = Object.FindObjectsByType<Player>(FindObjectsSortMode.None);
            target = players.FirstOrDefault(p =>
                p != null && p.GetPlayerName().Trim().ToLowerInvariant() == searchName);

            if (target == null)
            {
                Console.instance.Print("[SkillsReworked] Player '" + string.Join(" ", args.Skip(1)) + "' not found.");
                return;
            }
        }

        int oldPrestige = PlayerProgressionStore.GetPrestigeRank(target);
        PlayerProgressionStore.SetPrestigeRank(target, rank);
        // Read back after setting, so the message shows the value actually stored.
        int newPrestige = PlayerProgressionStore.GetPrestigeRank(target);

        string playerName = target.GetPlayerName();
        Console.instance.Print($"[SkillsReworked] Set prestige for '{playerName}' from {oldPrestige} to {newPrestige}.");

        if (target == Player.m_localPlayer)
        {
            // The local UI is refreshed only for the local player; a remote target's UI is not
            // updated from here.
            SkillUiController.RefreshAfterProgressionChange(target);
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
