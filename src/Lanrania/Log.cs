using System.Runtime.CompilerServices;
using MonoMod.Cil;

namespace Lanrania
{
    /// <summary>
    /// Writes through the plug-in's logger.
    /// </summary>
    public static class log
    {
        public static void warning(object data) => ItemBlacklist.ItemBlacklist.Logger.LogWarning(data);
        public static void message(object data) => ItemBlacklist.ItemBlacklist.Logger.LogMessage(data);
        public static void info(object data) => ItemBlacklist.ItemBlacklist.Logger.LogInfo(data);

        /// <summary>
        /// Names the hook method it was called from and the method its cursor edits.
        /// </summary>
        public static void LogErrorCaller(ILCursor cursor, string text, [CallerMemberName] string caller = "")
            => ItemBlacklist.ItemBlacklist.Logger.LogError($"{caller} ({cursor.Context.Method.DeclaringType.Name}.{cursor.Context.Method.Name}): {text}");
    }
}
