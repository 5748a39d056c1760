// A stand-in for the Unity engine: Debug writes to StandIn.LogWriter (errors to the console's error
// stream) and passes each message to the callback given to Application.RegisterLogCallback.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>A release build unless the host sets StandIn.DebugBuild: development-only screens and items stay hidden.</summary>
        public static bool isDebugBuild { get { return StandIn.DebugBuild; } }

        public static void Log(object message) { Write(message, LogType.Log); }
        public static void Log(object message, Object context) { Write(message, LogType.Log); }
        public static void LogFormat(string format, params object[] args) { Write(string.Format(format, args), LogType.Log); }
        public static void LogWarning(object message) { Write(message, LogType.Warning); }
        public static void LogError(object message) { Write(message, LogType.Error); }
        public static void LogException(Exception exception) { Write(exception, LogType.Exception); }

        // Pausing the editor: there is none.
        public static void Break() { }
        public static void DebugBreak() { }

        static void Write(object message, LogType type)
        {
            string text = message == null ? "Null" : message.ToString();
            if (type == LogType.Log)
            {
                StandIn.LogWriter.WriteLine(text);
            }
            else if (type == LogType.Warning)
            {
                StandIn.LogWriter.WriteLine("Warning: " + text);
            }
            else
            {
                Console.Error.WriteLine(type == LogType.Error ? "Error: " + text : text);
            }
            Application.LogCallback callback = Application.logCallback;
            if (callback != null)
            {
                callback(text, StackTraceUtility.ExtractStackTrace(), type);
            }
        }
    }
}
