using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting
{
    public static partial class MigratorConsoleWriter
    {
        /// <summary>The lines of one entry.</summary>
        private static IEnumerable<string> ConvertToConsoleEntries(ConsoleEntry entry)
        {
            switch (entry)
            {
                case ConsoleEntry.Error error:
                    yield return "Error: " + error.Message;
                    break;
                case ConsoleEntry.Info info:
                    yield return info.Message;
                    break;
                case ConsoleEntry.Progress progress:
                    yield return $"Progress: {progress.Value}";
                    break;
            }
        }
    }
}
