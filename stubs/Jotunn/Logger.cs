// Stands in for Jotunn.Logger: static logging into a BepInEx log source named "Jotunn".
using BepInEx.Logging;

namespace Jotunn
{
    public static class Logger
    {
        private static readonly ManualLogSource Source = new ManualLogSource("Jotunn");

        public static void LogInfo(object data) => Source.LogInfo(data);
        public static void LogWarning(object data) => Source.LogWarning(data);
        public static void LogError(object data) => Source.LogError(data);
    }
}
