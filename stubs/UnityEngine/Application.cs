// A stand-in for the Unity engine: Application (scene loading through the host's loader, paths,
// platform, quit, log callback), Time, Screen, Resources, StackTraceUtility and two attributes.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        Android = 11,
        LinuxPlayer = 13,
    }

    public enum LogType
    {
        Error = 0,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        internal static LogCallback logCallback;

        public static RuntimePlatform platform
        {
            // Always reports a Linux player, unlike Unity, which reports the platform actually
            // running.
            get { return RuntimePlatform.LinuxPlayer; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static int targetFrameRate
        {
            get { return -1; }
        }

        public static string streamingAssetsPath
        {
            get { return StandIn.StreamingAssetsPath; }
        }

        public static string dataPath
        {
            get { return Path.GetDirectoryName(StandIn.StreamingAssetsPath.TrimEnd('/', '\\')) ?? string.Empty; }
        }

        public static string loadedLevelName
        {
            get { return Engine.loadedLevelName; }
        }

        public static bool isLoadingLevel
        {
            get { return Engine.pendingLevel != null; }
        }

        /// <summary>The level is loaded after the current frame, by the host's StandIn.SceneLoader.</summary>
        public static void LoadLevel(string name)
        {
            Engine.pendingLevel = name;
        }

        /// <summary>Quits after the current frame (see StandIn.HasQuit).</summary>
        public static void Quit()
        {
            Engine.quitCalled = true;
        }

        /// <summary>
        /// An empty body: nothing is opened, unlike Unity, which hands the URL to the system.
        /// </summary>
        public static void OpenURL(string url)
        {
        }

        // Calls into a hosting web page: there is none.
        public static void ExternalCall(string functionName, params object[] args)
        {
        }

        public static void RegisterLogCallback(LogCallback handler)
        {
            logCallback = handler;
        }
    }

    public static class Time
    {
        public static float deltaTime
        {
            get { return Engine.deltaTime; }
        }

        public static float fixedDeltaTime
        {
            get { return Engine.fixedDeltaTime; }
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080, unlike Unity, which reports the real screen size.
        /// </summary>
        public static int width
        {
            get { return 1920; }
        }

        public static int height
        {
            get { return 1080; }
        }
    }

    public static class Resources
    {
        /// <summary>Answered by the host's StandIn.ResourceLoader.</summary>
        public static Object Load(string path)
        {
            return Engine.LoadAsset(path);
        }
    }

    public static class StackTraceUtility
    {
        public static string ExtractStackTrace()
        {
            return new System.Diagnostics.StackTrace(1, false).ToString();
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute
    {
        public ContextMenu(string name)
        {
        }
    }
}
