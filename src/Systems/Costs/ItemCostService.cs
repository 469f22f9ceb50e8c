/*
 * Looks up an item's shared name through ObjectDB, then uses it to show the item's localized name
 * and to count and remove the item in a player's inventory. The count and removal fail when the
 * prefab has no ItemDrop.
 */
namespace SkillsReworked.Systems.Costs
{
    public static class ItemCostService
    {
        public static string GetItemDisplayName(string prefabName)
        {
            string sharedName = GetItemSharedName(prefabName);
            // If no shared name is found, the raw prefab name is shown, for example when ObjectDB
            // isn't loaded yet.
            if (string.IsNullOrEmpty(sharedName))
                return prefabName ?? string.Empty;

            return Localization.instance.Localize(sharedName);
        }
        public static bool HasRequiredItems(Player player, string prefabName, int amount)
        {
            // A null player, a non-positive amount or an empty name counts as needing nothing.
            if (player == null || amount <= 0 || string.IsNullOrEmpty(prefabName))
                return true;

            var inventory = player.GetInventory();
            string sharedName = GetItemSharedName(prefabName);
            return inventory != null && !string.IsNullOrEmpty(sharedName) && inventory.CountItems(sharedName) >= amount;
        }

        public static bool TryConsumeItems(Player player, string prefabName, int amount)
        {
            // Counting first means a false result has removed nothing.
            if (!HasRequiredItems(player, prefabName, amount))
                return false;

            var inventory = player.GetInventory();
            string sharedName = GetItemSharedName(prefabName);
            if (inventory == null || string.IsNullOrEmpty(sharedName))
                return false;

            // Items are stored by their shared display name, not by the prefab name.
            inventory.RemoveItem(sharedName, amount);
            return true;
        }

        /// <summary>
        /// Returns null at the first missing step.
        /// </summary>
        private static string GetItemSharedName(string prefabName)
        {
            if (string.IsNullOrEmpty(prefabName)) return null;

            var objectDB = ObjectDB.instance;
            if (objectDB == null) return null;

            var prefab = objectDB.GetItemPrefab(prefabName);
            if (prefab == null) return null;

            var itemDrop = prefab.GetComponent<ItemDrop>();
            if (itemDrop == null) return null;

            return itemDrop.m_itemData.m_shared.m_name;
        }
    }
}
