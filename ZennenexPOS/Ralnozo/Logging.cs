using System;
using System.IO;

namespace Ralnozo
{
    /// <summary>
    /// Appends each message with its time to Error.log beside the program; when the file can't be
    /// written the message goes to stderr instead.
    /// </summary>
    public static class Logging
    {
        private static readonly object sync = new object();

        private static readonly string logFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Error.log");

        public static void LogError(string message)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " ERROR " + message + Environment.NewLine;
            lock (sync)
            {
                try
                {
                    File.AppendAllText(logFilePath, line);
                }
                catch (Exception)
                {
                    Console.Error.Write(line);
                }
            }
        }
    }
}
