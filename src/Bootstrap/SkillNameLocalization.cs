/*
 * Registers display names for the level skill and each attribute in AttributeRegistry.All under
 * the game's "skill_" plus numeric skill type keys. The localization cache is cleared only when at
 * least one name was added or changed. Nothing happens while no localization instance exists.
 */
using SkillsReworked.Systems.Attributes;

namespace SkillsReworked.Bootstrap;

internal static class SkillNameLocalization
{
    public static void Refresh()
    {
        if (Localization.instance == null) return;

        bool changed = Set(SkillsReworkedPlugin.LevelSkillType, Localization.instance.Localize("$m2_sr_skill_name"));
        foreach (AttributeId id in AttributeRegistry.All)
            changed |= Set(AttributeRegistry.GetSkillType(id), AttributeRegistry.GetDisplayName(id));

        if (changed)
            Localization.instance.m_cache.EvictAll();
    }

    private static bool Set(Skills.SkillType skillType, string name)
    {
        string key = "skill_" + ((int)skillType).ToString();
        // An identical existing entry returns false, so repeated refreshes with unchanged names
        // never evict the cache.
        if (Localization.instance.m_translations.TryGetValue(key, out string existing) && existing == name)
            return false;
        Localization.instance.AddWord(key, name);
        return true;
    }
}
