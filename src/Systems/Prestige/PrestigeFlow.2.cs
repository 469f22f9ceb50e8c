using SkillsReworked.Bootstrap;
using SkillsReworked.Persistence;
using SkillsReworked.Systems.Common;
using SkillsReworked.Systems.Costs;
using SkillsReworked.Systems.Attributes;
using SkillsReworked.Systems.Progression;
using SkillsReworked.Systems.Reset;

namespace SkillsReworked.Systems.Prestige
{
    /// <summary>
    /// Gate and execution for trading a character level for one prestige rank, optionally paying
    /// items first.
    /// </summary>
    public static class PrestigeFlow
    {
        public static event System.Action<Player> OnExecuted;
        /// <summary>
        /// Returns false with a null message when there is no player, prestige is disabled or the
        /// player has no skills; a message is only set for a too-low level or the maximum rank.
        /// </summary>
        public static bool CanStart(Player player, out string failureMessage)
        {
            failureMessage = null;
            if (player == null) return false;
            bool enabled = ModConfig.PrestigeEnabled;
            if (!enabled) return false;

            var skills = player.GetSkills();
            if (skills == null) return false;

            int required = ModConfig.PrestigeRequiredLevel;
            int current = LevelSkillService.GetLevel(skills);
            if (current < required)
            {
                string need = Localization.instance.Localize("$m2_sr_prestige_need_level");
                failureMessage = string.Format(need, required);
                return false;
            }

            int max = AttributePointService.MaxPrestigeRank;
            int rank = PlayerProgressionStore.GetPrestigeRank(player);
            if (rank >= max)
            {
                failureMessage = Localization.instance.Localize("$m2_sr_prestige_max_rank");
                return false;
            }

            return true;
        }
        /// <summary>
        /// On success the rank rises by one and level and attributes are reset; every outcome is
        /// reported as notifications for the caller to show.
        /// </summary>
        public static FlowExecutionResult Execute(Player player)
        {
            if (!CanStart(player, out string failureMessage))
                return FlowExecutionResult.Failed().AddNotification(MessageHud.MessageType.Center, failureMessage);

            var skills = player.GetSkills();

            // Item cost (optional, configurable)
            bool costEnabled = ModConfig.PrestigeItemCostEnabled;
            string costItem = ModConfig.PrestigeItemName;
            int costAmount = ModConfig.PrestigeItemAmount;
            // The item check repeats the same cost conditions as the consume step below, so a
            // missing item aborts before anything is taken or reset.
            if (costEnabled && costAmount > 0 && !string.IsNullOrEmpty(costItem)
                && !ItemCostService.HasRequiredItems(player, costItem, costAmount))
            {
                string need = Localization.instance.Localize("$m2_sr_prestige_need_items");
                string itemName = ItemCostService.GetItemDisplayName(costItem);
                return FlowExecutionResult.Failed().AddNotification(MessageHud.MessageType.Center, string.Format(need, costAmount, itemName));
            }

            var result = FlowExecutionResult.Succeeded();

            // If consuming fails here, the prestige still goes ahead, only without the cost
            // notification.
            if (costEnabled && costAmount > 0 && !string.IsNullOrEmpty(costItem)
                && ItemCostService.TryConsumeItems(player, costItem, costAmount))
            {
                string taken = Localization.instance.Localize("$m2_sr_prestige_cost_items");
                string itemName = ItemCostService.GetItemDisplayName(costItem);
                result.AddNotification(MessageHud.MessageType.TopLeft, string.Format(taken, costAmount, itemName));
            }

            // Increment rank, then reset everything except prestige rank.
            PlayerProgressionStore.AddPrestigeRank(player, 1);
            // The rank is added before the resets, so the resets must leave the prestige rank
            // untouched or the new rank is lost.
            ProgressionResetService.ResetLevelSkill(skills);
            ProgressionResetService.ResetAttributes(player);

            int newRank = PlayerProgressionStore.GetPrestigeRank(player);
            string done = Localization.instance.Localize("$m2_sr_prestige_done");
            // Listeners run after the reset, so they see the new rank and the cleared level.
            OnExecuted?.Invoke(player);
            return result.AddNotification(MessageHud.MessageType.TopLeft, string.Format(done, newRank));
        }
    }
}
