/*
 * Registers eight attribute skills with the skill manager and ties each AttributeId slot to an
 * identifier string and the skill type that results. RegisterAll must run first: it loads the
 * shared fallback icon and fills the Types array that GetSkillType, TryGetAttribute and
 * RefreshPresentation read. The first four slots use localized name and description tokens, and
 * the rest get English placeholder text. A display name or description comes from the configured
 * name unless that name is blank or equals the default, in which case localization tokens are
 * used.
 */
using System;
using SkillsReworked.Systems.Attributes;
using UnityEngine;

namespace SkillsReworked.Bootstrap
{
    public static class AttributeRegistry
    {
        public const int MaxLevel = 100;

        /// <summary>
        /// Order matters: a position in this array is the slot index for Identifiers, Types and
        /// Tokens, and GetSkillType casts the enum straight to that index.
        /// </summary>
        public static readonly AttributeId[] All =
        {
            AttributeId.Strength, AttributeId.Dexterity, AttributeId.Intelligence, AttributeId.Endurance,
            AttributeId.Attribute5, AttributeId.Attribute6, AttributeId.Attribute7, AttributeId.Attribute8
        };

        private static readonly string[] Identifiers =
        {
            "M2Strength", "M2Dexterity", "M2Intelligence", "M2Endurance", "M2Attribute5", "M2Attribute6", "M2Attribute7", "M2Attribute8"
        };

        /// <summary>
        /// Only the first BuiltInCount slots have tokens, so every index into this array is guarded
        /// by a check against BuiltInCount.
        /// </summary>
        private static readonly string[] Tokens = { "str", "dex", "int", "end" };
        /// <summary>
        /// Filled by RegisterAll; until then every entry holds the default SkillType value.
        /// </summary>
        private static readonly Skills.SkillType[] Types = new Skills.SkillType[All.Length];
        internal const int BuiltInCount = 4;
        private static Sprite _fallbackIcon;

        internal static void RegisterAll()
        {
            _fallbackIcon = EmbeddedIcons.Load("M2CharacterLevel.png");
            for (int index = 0; index < All.Length; index++)
            {
                bool builtIn = index < BuiltInCount;
                // Example: index 1 gives "$m2_sr_attr_dex_name", and index 5 gives "Attribute 6".
                string fallbackName = builtIn
                    ? "$m2_sr_attr_" + Tokens[index] + "_name"
                    : "Attribute " + (index + 1);

                SkillManager.Skill skill = OwnSkills.Register(Identifiers[index], fallbackName, _fallbackIcon, 1f);
                if (builtIn)
                {
                    skill.Name.Alias(fallbackName);
                    skill.Description.Alias("$m2_sr_attr_" + Tokens[index] + "_desc");
                }
                else
                {
                    skill.Name.English("Attribute " + (index + 1));
                    skill.Description.English(string.Empty);
                }

                // Stores the type resolved from the identifier, so later lookups read this array
                // instead of asking the skill manager.
                Types[index] = SkillManager.Skill.fromName(Identifiers[index]);
                SkillsReworkedPlugin.Log.LogInfo($"Registered attribute {All[index]}: {Types[index]}");
            }
        }

        public static Skills.SkillType GetSkillType(AttributeId attribute) => Types[(int)attribute];

        public static bool IsAttribute(Skills.SkillType skillType)
        {
            return TryGetAttribute(skillType, out _);
        }

        public static bool TryGetAttribute(Skills.SkillType skillType, out AttributeId attribute)
        {
            for (int index = 0; index < Types.Length; index++)
            {
                // None never counts as an attribute, even when a slot holds it.
                if (Types[index] != skillType || skillType == Skills.SkillType.None)
                {
                    continue;
                }

                attribute = All[index];
                return true;
            }

            // Strength is only a placeholder on failure, so callers must check the return value.
            attribute = AttributeId.Strength;
            return false;
        }

        public static string GetDisplayName(AttributeId attribute)
        {
            // A configured name that differs from the default, compared after trimming and
            // ignoring case, wins over localization.
            if (!HasDefaultName(attribute))
            {
                return ModConfig.GetAttributeName(attribute).Trim();
            }

            int index = (int)attribute;
            // Example: Attribute6 is index 5, so the slot format string receives 6.
            return index < BuiltInCount
                ? Localize("$m2_sr_attr_" + Tokens[index] + "_name")
                : string.Format(Localize("$m2_sr_attr_slot_name"), index + 1);
        }

        private static bool HasDefaultName(AttributeId attribute)
        {
            string configuredName = ModConfig.GetAttributeName(attribute)?.Trim();
            return string.IsNullOrEmpty(configuredName)
                || string.Equals(configuredName, ModConfig.GetDefaultAttributeName(attribute), StringComparison.OrdinalIgnoreCase);
        }

        public static string GetDescription(AttributeId attribute)
        {
            int index = (int)attribute;
            // Slots with a custom name, and slots past the built-in four, share one format
            // description that embeds the display name.
            if (index < BuiltInCount && HasDefaultName(attribute))
            {
                return Localize("$m2_sr_attr_" + Tokens[index] + "_desc");
            }

            return string.Format(Localize("$m2_sr_attr_custom_desc"), GetDisplayName(attribute));
        }

        public static void RefreshPresentation(Skills skills)
        {
            // Does nothing until the Skills component has its definition list.
            if (skills?.m_skills == null)
            {
                return;
            }

            foreach (AttributeId attribute in All)
            {
                Skills.SkillDef definition = FindDef(skills, GetSkillType(attribute));
                if (definition == null)
                {
                    continue;
                }

                // Rewritten on each call, so config changes appear after another refresh.
                definition.m_description = GetDescription(attribute);
                definition.m_icon = GetIcon(skills, attribute);
            }
        }

        private static Sprite GetIcon(Skills skills, AttributeId attribute)
        {
            // Borrows the icon of the first skill mapped to this attribute; with no mapping, no
            // definition or no icon, it uses the level icon loaded in RegisterAll.
            Sprite icon = AttributeMappingService.TryGetFirstSkill(attribute, out Skills.SkillType first)
                ? FindDef(skills, first)?.m_icon
                : null;
            return icon != null ? icon : _fallbackIcon;
        }

        private static Skills.SkillDef FindDef(Skills skills, Skills.SkillType skillType)
        {
            foreach (Skills.SkillDef candidate in skills.m_skills)
            {
                if (candidate != null && candidate.m_skill == skillType)
                {
                    return candidate;
                }
            }

            return null;
        }

        private static string Localize(string token)
        {
            // Before localization exists, the raw token is returned unchanged.
            return Localization.instance != null ? Localization.instance.Localize(token) : token;
        }
    }
}
