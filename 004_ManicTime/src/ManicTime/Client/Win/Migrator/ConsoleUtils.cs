using System;

namespace ManicTime.Client.Win.Migrator
{
    public static class ConsoleUtils
    {
        public static void WriteInfo(string message) => Console.WriteLine(message);

        /// <summary>The message is built only when written.</summary>
        public static void WriteInfo(Func<string> message) => WriteInfo(message());

        public static void WriteError(string message) => Console.Error.WriteLine("Error: " + message);

        public static void WriteElapsed(Func<TimeSpan> elapsed) => WriteInfo($"Elapsed: {elapsed():g}");

        /// <summary>Writes the elapsed time when the scope ends.</summary>
        public static IDisposable MeasureScope(Func<TimeSpan> elapsed) => new Scope(() => WriteElapsed(elapsed));

        private sealed class Scope : IDisposable
        {
            private readonly Action end;

            public Scope(Action end)
            {
                this.end = end;
            }

            public void Dispose() => end();
        }
    }
}
