// Stand-in for the outside BitFactory.Logging library, which no package registry serves. It holds
// only the members that BelroFen.Common calls, and writes each entry as one line through
// System.Diagnostics.Trace, so a program's trace listeners show it.
using System;
using System.Diagnostics;

namespace BitFactory.Logging
{
    public class ConfigLogger
    {
        public static readonly ConfigLogger Instance = new ConfigLogger();

        public void LogError(object message)
        {
            Log("Error", message);
        }

        public void LogDebug(object message)
        {
            Log("Debug", message);
        }

        public void LogDebug(object message, Exception ex)
        {
            Log("Debug", message + ": " + ex);
        }

        private static void Log(string level, object message)
        {
            Trace.WriteLine(DateTime.Now.ToString("s") + " " + level + ": " + message);
        }
    }
}
