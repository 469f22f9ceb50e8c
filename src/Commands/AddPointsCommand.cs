/*
 * A cheat console command that frees skill points by lowering the player's stored spent-points
 * count, then prints the new available total and refreshes the skill panel. It does not add to the
 * total, so available points rise only by as much as had been spent.
 */
using System;
using Jotunn.Entities;
using SkillsReworked.Persistence;
using SkillsReworked.Systems.Progression;
using SkillsReworked.UI.SkillPanel;

namespace SkillsReworked.Commands
{
    public class AddPointsCommand : ConsoleCommand
    {
        public override string Name => "sr_addpoints";
        public override string Help => "Add free skill points (reduces spent count): sr_addpoints <amount>";
        public override bool IsCheat => true;

        public override void Run(string[] args)
        {
            if (Player.m_localPlayer == null)
            {
                Console.instance.Print("No local player.");
                return;
            }

            // Missing, non-numeric, zero or negative amounts all print the usage text and change
            // nothing.
            if (args.Length < 1 || !int.TryParse(args[0], out var amount) || amount <= 0)
            {
                Console.instance.Print("Usage: sr_addpoints <amount>");
                return;
            }

            var player = Player.m_localPlayer;
            var spent = PlayerProgressionStore.GetSpentSkillPoints(player);
            // The result is clamped at zero, so asking for more than was spent frees only what was
            // spent. For example, spent 3 and amount 5 gives after 0, and the message reports 3.
            var after = Math.Max(0, spent - amount);
            PlayerProgressionStore.SetSpentSkillPoints(player, after);
            var available = SkillPointService.GetAvailablePoints(player);
            Console.instance.Print($"[SR] Reduced spent points by {spent - after}. Available: {available}");
            SkillUiController.RefreshAfterProgressionChange(player);
        }
    }
}
