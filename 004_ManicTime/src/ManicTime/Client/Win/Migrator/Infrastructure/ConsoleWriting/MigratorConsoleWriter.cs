/*
 * Writes console entries one call at a time under a static lock, so lines from concurrent callers
 * never interleave.
 */
using System;
using System.Linq;
using ManicTime.Client.Win.Migrator.Infrastructure;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;

namespace ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting
{
    public static partial class MigratorConsoleWriter
    {
        private static readonly object Locker = new object();

        public static void Write(ConsoleEntry entry)
        {
            lock (Locker)
            {
                var entries = ConvertToConsoleEntries(entry);
                // Output starts with a line break and a space, and the converted entries are
                // joined by a space and a line break.
                var text = Environment.NewLine + " " + string.Join(" " + Environment.NewLine, entries);
                Console.WriteLine(text);
            }
        }
    }
}
