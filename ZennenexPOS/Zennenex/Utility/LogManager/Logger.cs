/*
 * Writes an exception as one error line through Ralnozo.Logging, prefixed with the type and method
 * it came from, using "?" for whichever of these is missing.
 */
using System;
using System.Reflection;

namespace Zennenex.Utility.LogManager
{
    public static class Logger
    {
        public static void SaveError(Exception ex, MethodBase method)
        {
            SaveError(ex, method?.DeclaringType, method);
        }

        public static void SaveError(Exception ex, Type type, MethodBase method)
        {
            Ralnozo.Logging.LogError((type?.FullName ?? "?") + "." + (method?.Name ?? "?") + ": " + ex);
        }
    }
}
