// Stand-in for BepInEx.Logging: log sources and the central log that prints each line (Debug lines are dropped).

namespace BepInEx.Logging
{
    /// <summary>
    /// Sources print through one writer; unlike BepInEx's flags enum, LogLevel here lacks Fatal and
    /// Message.
    /// </summary>
    public enum LogLevel { Debug, Info, Warning, Error }

    public static class Logger
    {
        internal static void Write(LogLevel level, string source, object data)
        {
            string message = data?.ToString() ?? "null";
            if (level != LogLevel.Debug) System.Console.WriteLine($"[{level}:{source}] {message}");
        }
    }

    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        public void LogDebug(object data) => Logger.Write(LogLevel.Debug, SourceName, data);
        public void LogInfo(object data) => Logger.Write(LogLevel.Info, SourceName, data);
        public void LogWarning(object data) => Logger.Write(LogLevel.Warning, SourceName, data);
        public void LogError(object data) => Logger.Write(LogLevel.Error, SourceName, data);
    }
}
