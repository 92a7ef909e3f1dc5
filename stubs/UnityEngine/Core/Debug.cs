// Stand-in for the Unity engine: Debug (console messages, also raised on Application.logMessageReceived).
using System;
using System.Diagnostics;

namespace UnityEngine
{
    /// <summary>Writes messages to the console.</summary>
    public static class Debug
    {
        /// <summary>Logs a message about the given object.</summary>
        public static void Log(object message, Object context)
        {
            Write(LogType.Log, message);
        }

        /// <summary>Logs a warning about the given object.</summary>
        public static void LogWarning(object message, Object context)
        {
            Write(LogType.Warning, message);
        }

        /// <summary>Logs an error.</summary>
        public static void LogError(object message)
        {
            Write(LogType.Error, message);
        }

        /// <summary>Logs an error about the given object.</summary>
        public static void LogError(object message, Object context)
        {
            Write(LogType.Error, message);
        }

        // Host side (not Unity API): logs an exception thrown by a script message, as the engine
        // does when a message throws: the frame goes on.
        internal static void LogScriptException(Exception exception)
        {
            string condition = exception.GetType().Name + ": " + exception.Message;
            Console.WriteLine("Exception: " + exception);
            Application.RaiseLogMessage(condition, exception.StackTrace ?? string.Empty, LogType.Exception);
        }

        static void Write(LogType type, object message)
        {
            string condition = message == null ? "Null" : message.ToString();
            // Skips Write and the public Debug method that called it.
            string stackTrace = new StackTrace(2, false).ToString();
            switch (type)
            {
                case LogType.Warning:
                    Console.WriteLine("Warning: " + condition);
                    break;
                case LogType.Error:
                    Console.WriteLine("Error: " + condition);
                    break;
                default:
                    Console.WriteLine(condition);
                    break;
            }
            Application.RaiseLogMessage(condition, stackTrace, type);
        }
    }
}
