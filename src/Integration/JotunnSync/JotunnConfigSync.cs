using System;
using System.Reflection;
using Jotunn;

namespace SkillsReworked.Integration.JotunnSync;

/// <summary>
/// Triggers Jotunn's config synchronization through reflection, since
/// SynchronizeChangedConfig is not public. The MethodInfo is resolved once and reused.
/// </summary>
internal static class JotunnConfigSync
{
    /// <summary>
    /// Resolved once at type load; null if Jotunn renames or removes the method.
    /// </summary>
    private static readonly MethodInfo Method = typeof(Jotunn.Managers.SynchronizationManager)
        .GetMethod(
            "SynchronizeChangedConfig",
            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

    /// <summary>
    /// Only a parameterless overload is accepted, so Invoke with null arguments cannot mismatch.
    /// </summary>
    public static bool IsAvailable => Method is { } m && m.GetParameters().Length == 0;

    /// <summary>Sends the current config out the standard way. Returns true if it was sent.</summary>
    public static bool Send()
    {
        if (!IsAvailable)
        {
            Logger.LogError("[SkillsReworked] Jotunn's SynchronizeChangedConfig was not found; config not sent.");
            return false;
        }

        try
        {
            Method.Invoke(Jotunn.Managers.SynchronizationManager.Instance, null);
            return true;
        }
        catch (Exception ex)
        {
            Logger.LogError($"[SkillsReworked] Sending the config failed: {ex}");
            return false;
        }
    }
}
