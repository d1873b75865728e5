using System;

namespace ManicTime.Client.Win.Migrator.Utils
{
    /// <summary>The migrator's error log: the console's error stream.</summary>
    public static class Log
    {
        public static void Error(string message) => ConsoleUtils.WriteError(message);

        public static void Error(Exception exception) => ConsoleUtils.WriteError($"{exception.GetType().Name}: {exception.Message}");
    }
}
