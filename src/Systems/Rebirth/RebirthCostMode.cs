namespace SkillsReworked.Systems.Rebirth
{
    /// <summary>How rebirth is priced: no cost, level only, item only, or both.</summary>
    public enum RebirthCostMode
    {
        /// <summary>
        /// Declaration order fixes the numbers, None = 0 through Both = 3.
        /// </summary>
        None,
        LevelOnly,
        ItemOnly,
        Both,
    }
}
