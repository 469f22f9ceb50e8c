/*
 * Defines the two values, active or passive, that a skill can default to.
 */
namespace SkillsReworked.Bootstrap
{
    public enum UnknownSkillDefault
    {
        Active,
        Passive
    }
}
