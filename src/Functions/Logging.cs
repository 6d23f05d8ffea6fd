/*
 * Thin static wrappers that pass messages at debug, info, warning or error level to the plugin's
 * shared log source, so other classes need not reach Plugin.GCLogger themselves.
 */
namespace GuckCollector.Functions
{
    public static class Logging
    {
        public static void LogDebug(string debug)
        {
            Plugin.GCLogger.LogDebug(debug);
        }
        public static void LogInfo(string info)
        {
            Plugin.GCLogger.LogInfo(info);
        }
        public static void LogWarning(string warning)
        {
            Plugin.GCLogger.LogWarning(warning);
        }
        public static void LogError(string error)
        {
            Plugin.GCLogger.LogError(error);
        }
    }
}
