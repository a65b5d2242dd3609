// Stand-in for ZenleVia.Logging.DLogger (maker's logging library): writes through Debug.Log* as "[Category] message".
using UnityEngine;

namespace ZenleVia.Logging
{
    public static class DLogger
    {
        public static void Log(string message, DLogCategory category) => Log(message, null, category);
        public static void Log(string message, Object context = null, DLogCategory category = null) => Debug.Log(Format(message, category), context);

        public static void LogWarning(string message, DLogCategory category) => LogWarning(message, null, category);
        public static void LogWarning(string message, Object context = null, DLogCategory category = null) => Debug.LogWarning(Format(message, category), context);

        public static void LogError(string message, DLogCategory category) => LogError(message, null, category);
        public static void LogError(string message, Object context = null, DLogCategory category = null) => Debug.LogError(Format(message, category), context);

        // The Dev variants are the development-build logs; here every build is one.
        public static void LogDev(string message, DLogCategory category) => Log(message, null, category);
        public static void LogDev(string message, Object context = null, DLogCategory category = null) => Log(message, context, category);

        public static void LogDevWarning(string message, DLogCategory category) => LogWarning(message, null, category);
        public static void LogDevWarning(string message, Object context = null, DLogCategory category = null) => LogWarning(message, context, category);

        public static void LogDevError(string message, DLogCategory category) => LogError(message, null, category);
        public static void LogDevError(string message, Object context = null, DLogCategory category = null) => LogError(message, context, category);

        private static string Format(string message, DLogCategory category) => category == null ? message : $"[{category.Name}] {message}";
    }
}
