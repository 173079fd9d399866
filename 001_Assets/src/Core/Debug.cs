/*
 * Forwards to UnityEngine.Debug and calls string.Format only when arguments are given. For
 * example, Log("hp {0}", 5) logs "hp 5", while "{x}" with no arguments is logged as written.
 */
namespace ZENLANIX
{
    public class Debug
    {
        /// <summary>
        /// The protected constructor allows FC.Debug to derive from this class but prevents
        /// creating instances elsewhere.
        /// </summary>
        protected Debug() { }

        public static void Log(object message) { UnityEngine.Debug.Log(message); }
        public static void Log(string format, params object[] args) { UnityEngine.Debug.Log(Format(format, args)); }
        public static void LogWarning(object message) { UnityEngine.Debug.LogWarning(message); }
        public static void LogWarning(string format, params object[] args) { UnityEngine.Debug.LogWarning(Format(format, args)); }
        public static void LogError(object message) { UnityEngine.Debug.LogError(message); }
        public static void LogError(string format, params object[] args) { UnityEngine.Debug.LogError(Format(format, args)); }

        private static string Format(string format, object[] args)
        {
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }
    }
}
