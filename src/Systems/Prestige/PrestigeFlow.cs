/*
 * Runs a prestige from start to end. It checks the required level and the rank cap, checks and
 * takes the item cost, raises the stored rank, then clears the level skill and the attributes.
 * Results come back as a FlowExecutionResult, so callers display the messages instead of the flow
 * doing it. OnExecuted fires only after everything has been written.
 */
namespace SkillsReworked.Systems.Prestige;

using System;
using SkillsReworked.Bootstrap;
using SkillsReworked.Persistence;
using SkillsReworked.Systems.Attributes;
using SkillsReworked.Systems.Common;
using SkillsReworked.Systems.Progression;
using SkillsReworked.Systems.Reset;
using UnityEngine;

/// <summary>Coordinates prestige validation, payment, settlement, and player messaging.</summary>
public static class PrestigeFlow
{
    /// <summary>Raised after a prestige has committed its persistent state.</summary>
    public static event Action<Player> OnExecuted;

    public static bool CanStart(Player player, out string failureMessage)
    {
        // Null player, prestige turned off and missing skills all fail with a null message.
        // AddNotification drops null text, so these failures show nothing.
        failureMessage = null;
        if (player == null)
        {
            return false;
        }

        if (!ModConfig.PrestigeEnabled)
        {
            return false;
        }

        Skills skills = player.GetSkills();
        if (skills == null)
        {
            return false;
        }

        int requiredLevel = ModConfig.PrestigeRequiredLevel;
        int level = LevelSkillService.GetLevel(skills);
        if (level < requiredLevel)
        {
            failureMessage = string.Format(Localization.instance.Localize("$m2_sr_prestige_need_level"), requiredLevel);
            return false;
        }

        int maxRank = AttributePointService.MaxPrestigeRank;
        int rank = PlayerProgressionStore.GetPrestigeRank(player);
        // A rank at or above the cap blocks further prestige. A cap of zero blocks it from the
        // start.
        if (rank >= maxRank)
        {
            failureMessage = Localization.instance.Localize("$m2_sr_prestige_max_rank");
            return false;
        }

        return true;
    }

    public static FlowExecutionResult Execute(Player player)
    {
        if (!CanStart(player, out string failureMessage))
        {
            return FlowExecutionResult.Failed()
                .AddNotification(MessageHud.MessageType.Center, failureMessage);
        }

        Skills skills = player.GetSkills();
        // With the item cost turned off the amount is 0, so ItemPrice treats the prestige as free
        // and neither checks nor takes items.
        ItemPrice cost = new(
            ModConfig.PrestigeItemName,
            ModConfig.PrestigeItemCostEnabled ? ModConfig.PrestigeItemAmount : 0);
        // A null result means the player can afford the cost, and any other value is the failure
        // to return.
        FlowExecutionResult affordability = cost.CheckAffordable(player, "$m2_sr_prestige_need_items");
        if (affordability != null)
        {
            return affordability;
        }

        FlowExecutionResult result = FlowExecutionResult.Succeeded();
        cost.Pay(player, result, "$m2_sr_prestige_cost_items");
        // The rank goes up before the level and attributes are reset, and it is read back
        // afterwards, so the message shows the new rank. From rank 2 the player sees 3.
        PlayerProgressionStore.AddPrestigeRank(player, 1);
        ProgressionResetService.ResetLevelSkill(skills);
        ProgressionResetService.ResetAttributes(player);
        int rank = PlayerProgressionStore.GetPrestigeRank(player);
        string doneFmt = Localization.instance.Localize("$m2_sr_prestige_done");
        // Handlers run after the rank and resets are written and before the caller displays the
        // notifications.
        OnExecuted?.Invoke(player);
        return result.AddNotification(
            MessageHud.MessageType.TopLeft,
            string.Format(doneFmt, rank));
    }
}
