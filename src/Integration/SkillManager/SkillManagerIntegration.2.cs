using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Jotunn;

namespace SkillsReworked.Integration.SkillManager;

/// <summary>
/// Generic compatibility with any SkillManager fork.
/// Before the skill list is rebuilt, every skill a SkillManager fork has registered is
/// made known to the given <see cref="Skills"/> instance.
/// </summary>
internal static class SkillManagerIntegration
{
    /// <summary>
    /// One field per SkillManager copy, since each mod may bundle its own SkillManager.Skill.
    /// </summary>
    private static readonly List<FieldInfo> _skillsFields = [];
    private static bool _initialized;

    /// <summary>
    /// Registers every SkillManager-defined skill with the given skills instance,
    /// so vanilla's skill list rebuild picks it up. No-op when SkillManager is absent.
    /// </summary>
    internal static void TryInjectCustomSkillDefs(Skills skillsInstance)
    {
        if (skillsInstance == null)
            return;

        // The scan runs once per session; assemblies loaded after the first call are never seen.
        EnsureInitialized();

        if (_skillsFields.Count == 0)
            return; // No SkillManager fork present at all — nothing to inject.

        try
        {
            foreach (FieldInfo skillsField in _skillsFields)
            {
                IDictionary skillsDictionary;
                try
                {
                    skillsDictionary = skillsField.GetValue(null) as IDictionary;
                }
                catch (Exception ex)
                {
                    Logger.LogWarning($"Error reading '{skillsField.DeclaringType?.Assembly.GetName().Name}.SkillManager.Skill.skills': {ex}");
                    continue;
                }

                if (skillsDictionary == null || skillsDictionary.Count == 0)
                    continue;

                foreach (DictionaryEntry entry in skillsDictionary)
                {
                    if (entry.Key is not Skills.SkillType skillType)
                        continue;

                    // GetSkillDef is called only for its side effect of registering the def on
                    // this instance; the result is unused.
                    skillsInstance.GetSkillDef(skillType);
                }
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning($"Error while injecting SkillManager skills: {ex}");
        }
    }

    private static void EnsureInitialized()
    {
        if (_initialized)
            return;
        // Set before the scan so a scan that throws is not retried on every call.
        _initialized = true;

        try
        {
            var skillManagerTypes = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a =>
                {
                    // ReflectionTypeLoadException still yields the types that did load; other
                    // failures skip the assembly.
                    try { return (IEnumerable<Type>)a.GetTypes(); }
                    catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null); }
                    catch { return Array.Empty<Type>(); }
                })
                .Where(t => t is { FullName: "SkillManager.Skill" })
                .ToList();

            if (skillManagerTypes.Count == 0)
                return; // SkillManager isn't loaded under any assembly — nothing to integrate with.

            foreach (Type skillType in skillManagerTypes)
            {
                FieldInfo skillsField = skillType.GetField(
                    "skills",
                    BindingFlags.Static | BindingFlags.NonPublic);

                if (skillsField == null)
                {
                    Logger.LogWarning($"In assembly '{skillType.Assembly.GetName().Name}', " +
                                      "SkillManager.Skill has no static 'skills' field.");
                    continue;
                }

                _skillsFields.Add(skillsField);
                Logger.LogInfo($"Found SkillManager.Skill in assembly '{skillType.Assembly.GetName().Name}'.");
            }

            if (_skillsFields.Count == 0)
                Logger.LogWarning("SkillManager.Skill type(s) found, but no matching static 'skills' field.");
        }
        catch (Exception ex)
        {
            Logger.LogWarning($"Error during SkillManager integration initialization: {ex}");
        }
    }
}
