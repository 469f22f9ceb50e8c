/*
 * Lists five kinds of skill panel rows, Level through Hidden.
 */
namespace SkillsReworked.UI.SkillPanel;

public enum SkillRowKind
{
    Level,
    Attribute,
    Skill,
    Vanilla,
    Hidden,
}
