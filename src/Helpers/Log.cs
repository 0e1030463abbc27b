using System;
using System.IO;

namespace belreren.Helpers
{
    /// <summary>Log file in the program's folder.</summary>
    public static class Log
    {
        private static readonly string LogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "belreren.log");

        /// <summary>Appends a time-stamped line.</summary>
        public static void Write(string message) =>
            File.AppendAllText(LogPath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}{Environment.NewLine}");
    }
}
