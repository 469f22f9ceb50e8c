/*
 * Lists four migration modes, with default values 0 through 3.
 */
namespace SkillsReworked.Systems.Migration
{
    public enum MigrationMode
    {
        SkillXp,
        HighestSkill,
        BossProgress,
        PlayerChoice
    }
}
