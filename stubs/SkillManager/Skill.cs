// Stand-in for Blaxxun's SkillManager, the source file that add-ons compile in to add skills of
// their own: each Skill gets a SkillDef that every Skills component can find, a localized name,
// and its gain factor, which is the SkillDef's increase step. Members are those that
// SkillsReworked and the host call.
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace SkillManager
{
    public class LocalizeKey
    {
        private readonly string m_word;
        internal string m_alias;
        internal string m_english;

        public LocalizeKey(string word) => m_word = word;
        public LocalizeKey Alias(string alias) { m_alias = alias; Skill.Localize(); return this; }
        public LocalizeKey English(string text) { m_english = text; Skill.Localize(); return this; }

        internal void AddTo(Localization localization)
        {
            string text = m_alias != null ? localization.Localize(m_alias) : m_english;
            if (text != null) localization.AddWord(m_word, text);
        }
    }

    [HarmonyPatch]
    public class Skill
    {
        private static readonly Dictionary<Skills.SkillType, Skill> skills = new Dictionary<Skills.SkillType, Skill>();
        private static bool s_patched;

        private readonly Skills.SkillDef m_skillDef;
        public readonly LocalizeKey Name;
        public readonly LocalizeKey Description;
        public float SkillGainFactor { get => m_skillDef.m_increseStep; set => m_skillDef.m_increseStep = value; }
        public float SkillLoss = 5f;

        public Skill(string englishName, Sprite icon)
        {
            Skills.SkillType type = fromName(englishName);
            m_skillDef = new Skills.SkillDef { m_skill = type, m_icon = icon, m_description = "$skilldesc_" + (int)type };
            Name = new LocalizeKey("skill_" + (int)type).English(englishName);
            Description = new LocalizeKey("skilldesc_" + (int)type);
            skills[type] = this;
            Localize();
            if (!s_patched)
            {
                s_patched = true;
                new Harmony("SkillManager." + typeof(Skill).Assembly.GetName().Name).CreateClassProcessor(typeof(Skill)).Patch();
            }
        }

        // The skill type is derived from the name, so every client finds the same one.
        public static Skills.SkillType fromName(string englishName) => (Skills.SkillType)Math.Abs(englishName.GetStableHashCode());

        internal static void Localize()
        {
            if (Localization.instance == null) return;
            foreach (Skill skill in skills.Values) { skill.Name.AddTo(Localization.instance); skill.Description.AddTo(Localization.instance); }
        }

        [HarmonyPatch(typeof(Skills), nameof(Skills.GetSkillDef)), HarmonyPostfix]
        private static void AddSkillDef(Skills __instance, Skills.SkillType type, ref Skills.SkillDef __result)
        {
            if (__result != null || !skills.TryGetValue(type, out Skill skill)) return;
            __instance.m_skills.Add(skill.m_skillDef);
            __result = skill.m_skillDef;
        }

        [HarmonyPatch(typeof(Localization), nameof(Localization.SetupLanguage)), HarmonyPostfix, HarmonyPriority(Priority.Last)]
        private static void LocalizeOnLanguage() => Localize();
    }
}
