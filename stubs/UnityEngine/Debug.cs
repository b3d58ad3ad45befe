// Stand-in for UnityEngine.Debug and its logger: prints to standard output and raises Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public interface ILogger { bool logEnabled { get; set; } }

    sealed class Logger : ILogger { public bool logEnabled { get; set; } = true; }

    public static class Debug
    {
        internal static readonly Logger logger = new Logger();
        public static ILogger unityLogger => logger;

        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        /// <summary>
        /// In this stub LogException logs even when logEnabled is off, unlike Unity, whose logger
        /// drops the exception then.
        /// </summary>
        public static void LogException(Exception exception) => Emit(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");

        static void Write(LogType type, object message)
        {
            if (!logger.logEnabled) return;
            Emit(type, message == null ? "Null" : message.ToString(), type == LogType.Log || type == LogType.Warning ? "" : Environment.StackTrace);
        }

        // Exceptions the loop catches come through here whatever logEnabled says, as the engine reports them natively.
        internal static void Emit(LogType type, string condition, string stackTrace)
        {
            Console.WriteLine(type == LogType.Log ? condition : type == LogType.Exception ? "Exception: " + condition + "\n" + stackTrace : type + ": " + condition);
            Application.RaiseLog(condition, stackTrace, type);
        }
    }
}
