using System;
using System.Diagnostics;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timing
{
    /// <summary>
    /// A named timing scope: disposing it writes the name and the elapsed time to the trace.
    /// </summary>
    public static class Operation
    {
        public static IDisposable Time(string name)
        {
            return new Scope(name);
        }

        private sealed class Scope : IDisposable
        {
            private readonly string name;
            private readonly Stopwatch stopwatch = Stopwatch.StartNew();

            public Scope(string name)
            {
                this.name = name;
            }

            public void Dispose()
            {
                Trace.WriteLine($"{name}: {stopwatch.Elapsed}");
            }
        }
    }
}
