using Jotunn.Configs;
using Jotunn.Managers;

namespace SkillsReworked.Bootstrap
{
    internal static class LevelSkillRegistration
    {
        public const string NameToken = "$m2_sr_skill_name";

        /// <summary>
        /// Call once per session; each call adds another skill through Jotunn.
        /// </summary>
        public static Skills.SkillType RegisterLevelSkill()
        {
            SkillConfig config = new SkillConfig
            {
                Identifier = "M2CharacterLevel",
                Name = NameToken,
                Description = "$m2_sr_skill_desc",
                IncreaseStep = 0.1f,
                Icon = EmbeddedIcons.Load("M2CharacterLevel.png")
            };

            Skills.SkillType skillType = SkillManager.Instance.AddSkill(config);
            Jotunn.Logger.LogInfo($"Registered Level skill: {skillType}");
            return skillType;
        }
    }
}
