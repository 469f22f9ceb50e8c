/*
 * Registers the character level skill under a fixed identifier with the embedded level icon and
 * localized name and description tokens, then returns the skill type resolved from that
 * identifier.
 */
using UnityEngine;

namespace SkillsReworked.Bootstrap
{
    internal static class LevelSkillRegistration
    {
        public const string NameToken = "$m2_sr_skill_name";
        private const string Identifier = "M2CharacterLevel";

        public static Skills.SkillType RegisterLevelSkill()
        {
            Sprite icon = EmbeddedIcons.Load("M2CharacterLevel.png");

            SkillManager.Skill skill = OwnSkills.Register(Identifier, NameToken, icon, 0.1f);
            skill.Name.Alias(NameToken);
            skill.Description.Alias("$m2_sr_skill_desc");

            // The caller must keep this type, because it is not stored here.
            Skills.SkillType skillType = SkillManager.Skill.fromName(Identifier);
            SkillsReworkedPlugin.Log.LogInfo($"Registered Level skill: {skillType}");
            return skillType;
        }
    }
}
