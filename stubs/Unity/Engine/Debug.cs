// Stand-in for UnityEngine.Debug (Unity engine): logs to the console and raises Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message, null);
        public static void Log(object message, Object context) => Write(LogType.Log, message, context);
        public static void LogWarning(object message) => Write(LogType.Warning, message, null);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, context);
        public static void LogError(object message) => Write(LogType.Error, message, null);
        public static void LogError(object message, Object context) => Write(LogType.Error, message, context);
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context)
            => Application.RaiseLog($"{exception.GetType().Name}: {exception.Message}", exception.StackTrace ?? "", LogType.Exception, exception.ToString());
        /// <summary>
        /// The body is empty, so nothing is drawn, whereas Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }

        static void Write(LogType type, object message, Object context)
        {
            string text = message is Object o && !o ? "null" : message?.ToString() ?? "Null";
            Application.RaiseLog(text, type == LogType.Log ? "" : Environment.StackTrace, type, text);
        }
    }
}
