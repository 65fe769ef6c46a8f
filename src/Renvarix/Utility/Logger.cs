using System;
using System.IO;

namespace Renvarix.Utility
{
    /// <summary>
    /// Writes the mod's log file in the module folder, one line a call, indented by Indent/Undent.
    /// </summary>
    public static class Logger
    {
        private static readonly object _lock = new();
        private static int _indent;

        private static string LogFilePath => Path.Combine(PathProvider.ModFolderPath, "MixedGenderCompanions.log");

        public static void Log(string message)
        {
            lock (_lock)
            {
                File.AppendAllText(LogFilePath, new string(' ', _indent * 4) + message + Environment.NewLine);
            }
        }

        public static void LogWarning(string message) => Log("WARNING: " + message);

        public static void LogError(string message) => Log("ERROR: " + message);

        public static void LogError(Exception e) => LogError(e.ToString());

        /// <summary>
        /// Logs the line, then indents what follows until Undent.
        /// </summary>
        public static void Indent(string message)
        {
            Log(message);
            _indent++;
        }

        public static void Undent()
        {
            _indent = Math.Max(0, _indent - 1);
        }

        public static void ResetLog()
        {
            lock (_lock)
            {
                _indent = 0;
                File.WriteAllText(LogFilePath, "");
            }
        }
    }
}
