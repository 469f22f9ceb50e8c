using Jotunn.Configs;
using Jotunn.Managers;
using SkillsReworked.Systems.Attributes;
using UnityEngine;
using SkillType = Skills.SkillType;

namespace SkillsReworked.Bootstrap
{
    /// <summary>
    /// Owns the auxiliary skills that carry the character attributes.
    /// </summary>
    public static class AttributeRegistry
    {
        public const int MaxLevel = 100;

        /// <summary>
        /// Order matches the AttributeId values, since GetSkillType and TryGetAttribute index
        /// arrays by the enum's integer value.
        /// </summary>
        public static readonly AttributeId[] All =
        {
            AttributeId.Strength,
            AttributeId.Dexterity,
            AttributeId.Intelligence,
            AttributeId.Endurance,
            AttributeId.Attribute5,
            AttributeId.Attribute6,
            AttributeId.Attribute7,
            AttributeId.Attribute8
        };

        /// <summary>
        /// The first four entries have localization tokens; later slots fall back to generic names
        /// and the "$m2_sr_attr_slot_name" format.
        /// </summary>
        private const int BuiltInCount = 4;
        private static readonly string[] Identifiers =
        {
            "M2Strength",
            "M2Dexterity",
            "M2Intelligence",
            "M2Endurance",
            "M2Attribute5",
            "M2Attribute6",
            "M2Attribute7",
            "M2Attribute8"
        };
        /// <summary>
        /// Only covers the built-in slots, so every Tokens lookup is guarded by index &lt;
        /// BuiltInCount.
        /// </summary>
        private static readonly string[] Tokens = { "str", "dex", "int", "end" };
        /// <summary>
        /// Stays all default values until RegisterAll runs, so lookups before registration return
        /// the default SkillType.
        /// </summary>
        private static readonly SkillType[] Types = new SkillType[All.Length];
        private static Sprite _fallbackIcon;

        internal static void RegisterAll()
        {
            // Every attribute starts with the level skill's art; RefreshPresentation swaps in a
            // mapped skill's icon when one exists.
            _fallbackIcon = EmbeddedIcons.Load("M2CharacterLevel.png");
            for (int index = 0; index < All.Length; index++)
            {
                bool builtIn = index < BuiltInCount;
                SkillConfig config = new SkillConfig
                {
                    Identifier = Identifiers[index],
                    Name = builtIn ? "$m2_sr_attr_" + Tokens[index] + "_name" : "Attribute " + (index + 1),
                    Description = builtIn ? "$m2_sr_attr_" + Tokens[index] + "_desc" : string.Empty,
                    Icon = _fallbackIcon
                };
                Types[index] = SkillManager.Instance.AddSkill(config);
                Jotunn.Logger.LogInfo(string.Format("Registered attribute {0}: {1}", All[index], Types[index]));
            }
        }

        public static SkillType GetSkillType(AttributeId attribute)
        {
            return Types[(int)attribute];
        }

        public static bool IsAttribute(SkillType skillType)
        {
            return TryGetAttribute(skillType, out _);
        }

        public static bool TryGetAttribute(SkillType skillType, out AttributeId attribute)
        {
            for (int index = 0; index < Types.Length; index++)
            {
                // Checking against None keeps an unregistered slot, still at its default value,
                // from matching a None query.
                if (Types[index] == skillType && skillType != SkillType.None)
                {
                    attribute = All[index];
                    return true;
                }
            }

            // The out value is only a placeholder; callers must check the return value.
            attribute = AttributeId.Strength;
            return false;
        }

        public static string GetDisplayName(AttributeId attribute)
        {
            // A configured name counts as custom only when it is non-blank and differs, ignoring
            // case, from the default name.
            if (!HasDefaultName(attribute))
            {
                return ModConfig.GetAttributeName(attribute).Trim();
            }

            int index = (int)attribute;
            return index < BuiltInCount
                ? Localize("$m2_sr_attr_" + Tokens[index] + "_name")
                : string.Format(Localize("$m2_sr_attr_slot_name"), index + 1);
        }

        private static bool HasDefaultName(AttributeId attribute)
        {
            string configured = ModConfig.GetAttributeName(attribute)?.Trim();
            return string.IsNullOrEmpty(configured)
                || string.Equals(configured, ModConfig.GetDefaultAttributeName(attribute), System.StringComparison.OrdinalIgnoreCase);
        }

        public static string GetDescription(AttributeId attribute)
        {
            int index = (int)attribute;
            // A renamed built-in attribute gets the generic description, because its localized
            // text would describe the old name.
            if (index < BuiltInCount && HasDefaultName(attribute))
            {
                return Localize("$m2_sr_attr_" + Tokens[index] + "_desc");
            }

            return string.Format(
                Localize("$m2_sr_attr_custom_desc"),
                GetDisplayName(attribute));
        }

        public static void RefreshPresentation(Skills skills)
        {
            // Skills with no definition list yet are skipped rather than treated as an error.
            if (skills?.m_skills == null)
            {
                return;
            }

            for (int index = 0; index < All.Length; index++)
            {
                AttributeId attribute = All[index];
                Skills.SkillDef definition = FindDef(skills, GetSkillType(attribute));
                if (definition == null)
                {
                    // A definition can be absent, for example when registration has not reached
                    // this Skills instance, so the slot is left as is.
                    continue;
                }

                definition.m_description = GetDescription(attribute);
                definition.m_icon = GetIcon(skills, attribute);
            }
        }

        private static Sprite GetIcon(Skills skills, AttributeId attribute)
        {
            Sprite icon = AttributeMappingService.TryGetFirstSkill(attribute, out SkillType skillType)
                ? FindDef(skills, skillType)?.m_icon
                : null;
            // Falls back when there is no mapped skill, the skill has no definition, or its icon
            // is null; the fallback itself is null when the embedded art failed to load.
            return icon != null ? icon : _fallbackIcon;
        }

        private static Skills.SkillDef FindDef(Skills skills, SkillType skillType)
        {
            foreach (Skills.SkillDef definition in skills.m_skills)
            {
                if (definition != null && definition.m_skill == skillType)
                {
                    return definition;
                }
            }
            return null;
        }

        private static string Localize(string token)
        {
            // Before Localization exists the raw token is returned, so early callers see "$m2_..."
            // text rather than null.
            return Localization.instance != null ? Localization.instance.Localize(token) : token;
        }
    }
}
