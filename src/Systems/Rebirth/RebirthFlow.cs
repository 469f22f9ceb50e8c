/*
 * Rebirth gives back every spent attribute point: it charges the configured costs (whole Levels,
 * items or both) and resets all attributes to 0. The Level beyond the cost and the prestige rank
 * stay. Costs are checked before anything is taken, so a refused Rebirth takes nothing.
 */
using SkillsReworked.Bootstrap;
using SkillsReworked.Systems.Common;
using SkillsReworked.Systems.Progression;
using SkillsReworked.Systems.Reset;

namespace SkillsReworked.Systems.Rebirth;

public static class RebirthFlow
{
    public static FlowExecutionResult Execute(Player player)
    {
        Skills skills = player != null ? player.GetSkills() : null;
        if (skills == null) return FlowExecutionResult.Failed();

        RebirthCostMode mode = ModConfig.RebirthCostModeSetting;
        bool charged = ModConfig.RebirthCostEnabled && mode != RebirthCostMode.None;
        int levels = charged && (mode == RebirthCostMode.LevelOnly || mode == RebirthCostMode.Both) ? ModConfig.RebirthLevelLoss : 0;
        int items = charged && (mode == RebirthCostMode.ItemOnly || mode == RebirthCostMode.Both) ? ModConfig.RebirthItemAmount : 0;
        ItemPrice cost = new(ModConfig.RebirthItemName, items);

        // TryConsumeWholeLevels stops at 0 and still succeeds, so the Level is checked here.
        if (levels > 0 && LevelSkillService.GetLevel(skills) < levels)
        {
            return FlowExecutionResult.Failed().AddNotification(MessageHud.MessageType.Center,
                string.Format(Localization.instance.Localize("$m2_sr_rebirth_need_levels"), levels));
        }

        FlowExecutionResult affordability = cost.CheckAffordable(player, "$m2_sr_rebirth_need_items");
        if (affordability != null) return affordability;

        FlowExecutionResult result = FlowExecutionResult.Succeeded();
        if (levels > 0 && LevelProgressionService.TryConsumeWholeLevels(skills, levels))
        {
            result.AddNotification(MessageHud.MessageType.TopLeft,
                string.Format(Localization.instance.Localize("$m2_sr_rebirth_cost_levels"), levels));
        }
        cost.Pay(player, result, "$m2_sr_rebirth_cost_items");

        ProgressionResetService.ResetAttributes(player);
        return result.AddNotification(MessageHud.MessageType.TopLeft, Localization.instance.Localize("$m2_sr_rebirth_done"));
    }
}
