namespace SkillsReworked.Persistence
{
    /// <summary>
    /// Keys stored in Player.m_customData.
    /// </summary>
    internal static class PlayerCustomDataKeys
    {
        /// <summary>Prestige / rebirth rank.</summary>
        public const string PrestigeRank = "SkillsReworked.PrestigeRank";

        /// <summary>
        /// Values are persisted keys; changing any string orphans data saved under the old one.
        /// </summary>
        public const string AttributesMigrated = "SkillsReworked.AttributesMigrated";

        public const string SeenAttributePoints = "SkillsReworked.SeenAttributePoints";

        public const string Level = "SkillsReworked.Level";

        public const string LevelXp = "SkillsReworked.LevelXp";

        /// <summary>
        /// Prefix only; attribute entries append their own suffix.
        /// </summary>
        public const string AttributePrefix = "SkillsReworked.Attribute.";

        /// <summary>
        /// Prefix only; the boss's defeat key is appended once its boss XP multiplier was paid.
        /// </summary>
        public const string BossXpPaidPrefix = "SkillsReworked.BossXpPaid.";
    }
}
