// Stand-in for UnityEngine.Application (Unity engine): play state, data path, log callback.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        // Raised for every Debug.Log*/LogException (main thread or not).
        public static event LogCallback logMessageReceived;

        public static bool isPlaying => true;
        // Settable by a host or test (stand-in); defaults to PersistentData beside the program.
        public static string persistentDataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "PersistentData");

        static readonly object consoleLock = new object();
        internal static void RaiseLog(string condition, string stackTrace, LogType type, string consoleText)
        {
            lock (consoleLock)
            {
                if (type == LogType.Log) Console.Out.WriteLine(consoleText);
                else Console.Error.WriteLine($"{(type == LogType.Warning ? "Warning" : type == LogType.Exception ? "Exception" : "Error")}: {consoleText}");
            }
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }
}
