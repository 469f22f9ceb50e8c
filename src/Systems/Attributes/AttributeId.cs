/*
 * Identifies eight attributes by fixed integer values 0 through 7.
 */
namespace SkillsReworked.Systems.Attributes;

public enum AttributeId
{
    Strength = 0,
    Dexterity = 1,
    Intelligence = 2,
    Endurance = 3,
    Attribute5 = 4,
    Attribute6 = 5,
    Attribute7 = 6,
    Attribute8 = 7,
}
