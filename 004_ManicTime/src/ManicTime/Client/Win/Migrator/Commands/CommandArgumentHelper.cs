/*
 * Matches a command-line argument against a key by case-insensitive prefix, checks its value with
 * a predicate, and hands an accepted value to a setter, reporting success as a bool.
 */
using System;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;

namespace ManicTime.Client.Win.Migrator.Commands
{
    public static class CommandArgumentHelper
    {
        public static bool TryParse(
            string arg,
            string value,
            string key,
            Func<string, bool> set)
        {
            // Passes a do-nothing setter, so the given function only decides acceptance; the
            // result is true only when both the prefix and the value pass.
            return TryParse(arg, value, key, set, v => { });
        }

        public static bool TryParse(
            string arg,
            string value,
            string key,
            Func<string, bool> isValid,
            Action<string> set)
        {
            if (!arg.StartsWith(key, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (!isValid(value))
            {
                return false;
            }

            set(value);
            return true;
        }
    }
}
