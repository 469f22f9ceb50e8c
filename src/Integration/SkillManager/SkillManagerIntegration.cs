/*
 * Makes skills registered through SkillManager visible to Skills. It finds every loaded
 * SkillManager.Skill type through reflection and reads its static skills dictionary.
 * EnsureInitialized scans the loaded assemblies once and caches the matching fields.
 * TryInjectCustomSkillDefs then reads each dictionary on every call and calls Skills.GetSkillDef
 * for each SkillType key. Several assemblies may each carry their own SkillManager.Skill, and all
 * of them are handled. Failures are logged as warnings and never thrown to the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SkillsReworked.Bootstrap;

namespace SkillsReworked.Integration.SkillManager
{
    /// <summary>
    /// Picks up skills registered through SkillManager by reading the static <c>skills</c> dictionary of every
    /// loaded <c>SkillManager.Skill</c> type via reflection, without an assembly reference.
    /// </summary>
    internal static class SkillManagerIntegration
    {
        /// <summary>
        /// Holds the static skills fields found during the scan, one per assembly with a matching
        /// type. The list is filled once and only read afterwards.
        /// </summary>
        private static readonly List<FieldInfo> _skillsFields = new List<FieldInfo>();
        /// <summary>
        /// Set before the scan starts, so a failing or empty scan is not repeated.
        /// </summary>
        private static bool _initialized;

        /// <summary>
        /// Calls <c>Skills.GetSkillDef(…)</c> for every skill type found in a loaded
        /// <c>SkillManager.Skill.skills</c> dictionary, before <see cref="Skills.GetSkillList"/> builds its list.
        /// </summary>
        internal static void TryInjectCustomSkillDefs(Skills skillsInstance)
        {
            if (skillsInstance == null)
                return;

            EnsureInitialized();
            // Without any bound field, there is nothing to inject.
            if (_skillsFields.Count == 0) return;

            var skillType = default(Skills.SkillType);
            try
            {
                foreach (var field in _skillsFields)
                {
                    IDictionary dict;
                    // A field that cannot be read is logged and skipped; the remaining fields are
                    // still processed.
                    try { dict = field.GetValue(null) as IDictionary; }
                    catch (Exception e)
                    {
                        SkillsReworkedPlugin.Log.LogWarning(
                            $"Error reading '{field.DeclaringType?.Assembly.GetName().Name}.SkillManager.Skill.skills': {e}");
                        continue;
                    }

                    if (dict == null || dict.Count == 0) continue;

                    foreach (DictionaryEntry entry in dict)
                    {
                        // Keys of any other type are ignored.
                        if (!(entry.Key is Skills.SkillType)) continue;
                        skillType = (Skills.SkillType)entry.Key;

                        // The returned def is discarded; the call is made for its effect on the
                        // instance.
                        skillsInstance.GetSkillDef(skillType);
                    }
                }
            }
            catch (Exception e)
            {
                SkillsReworkedPlugin.Log.LogWarning($"Error while injecting SkillManager skills: {e}");
            }
        }

        /// <summary>
        /// Scans all currently loaded assemblies once. Every type named <c>SkillManager.Skill</c> gets its
        /// static <c>skills</c> field bound; types without that field are skipped with a warning.
        /// </summary>
        private static void EnsureInitialized()
        {
            if (_initialized) return;
            // Assemblies loaded after this first call are never scanned.
            _initialized = true;

            try
            {
                // Matching on the full type name needs no reference to the SkillManager assembly.
                var types = AppDomain.CurrentDomain.GetAssemblies()
                    .SelectMany(a =>
                    {
                        // When some types fail to load, the ones that did load are still searched;
                        // any other error skips that assembly.
                        try { return a.GetTypes(); }
                        catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
                        catch { return Array.Empty<Type>(); }
                    })
                    .Where(t => t != null && t.FullName == "SkillManager.Skill")
                    .ToList();

                if (types.Count == 0)
                    return; // SkillManager not loaded

                foreach (var type in types)
                {
                    // Only a static, non-public field named skills qualifies.
                    const BindingFlags flags = BindingFlags.Static | BindingFlags.NonPublic;
                    var field = type.GetField("skills", flags);
                    if (field == null)
                    {
                        SkillsReworkedPlugin.Log.LogWarning(
                            $"In assembly '{type.Assembly.GetName().Name}', SkillManager.Skill has no static 'skills' field.");
                        continue;
                    }

                    _skillsFields.Add(field);
                    SkillsReworkedPlugin.Log.LogInfo(
                        $"Found SkillManager.Skill in assembly '{type.Assembly.GetName().Name}'.");
                }

                if (_skillsFields.Count == 0)
                {
                    SkillsReworkedPlugin.Log.LogWarning(
                        "SkillManager.Skill type(s) found, but no matching static 'skills' field.");
                }
            }
            catch (Exception e)
            {
                SkillsReworkedPlugin.Log.LogWarning($"Error during SkillManager integration initialization: {e}");
            }
        }
    }
}
