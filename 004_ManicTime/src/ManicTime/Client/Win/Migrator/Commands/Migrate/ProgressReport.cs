/*
 * Merges progress from several weighted reporters into one whole percentage written to the
 * console. Each GetReporter call registers a ProgressItem and returns a delegate. Every call of
 * that delegate updates its item's weight, sums the weights of all registered items and prints the
 * total only when it changes. ReportCompleted forces 100.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;

    public class ProgressReport
    {
        /// <summary>
        /// Starts at 0, so a first total of 0 prints nothing.
        /// </summary>
        private int lastProgress;

        private readonly List<ProgressItem> timelineReports = new List<ProgressItem>();

        /// <param name="totalValue">total 100% progress value</param>
        public Action<long> GetReporter(long totalValue, double totalPct)
        {
            // totalPct is the share of the overall percentage this reporter can add, so reporters
            // alone reach 100 only when their totalPct values add up to 100.
            var timelineReport = new ReporterState { Progress = new ProgressItem(), TotalValue = totalValue, TotalPct = totalPct, Owner = this };

            this.timelineReports.Add(timelineReport.Progress);

            return timelineReport.ReportProgress;
        }

        public void ReportCompleted()
        {
            this.ReportPct(100);
        }

        private void ReportPct(int pct)
        {
            if (this.lastProgress != pct)
            {
                this.lastProgress = pct;
                Console.WriteLine(string.Format("Progress: {0}", pct));
            }
        }

        internal class ProgressItem
        {
            public double Weight { get; set; }
        }

        internal sealed class ReporterState
        {
            public ProgressItem Progress;
            public long TotalValue;
            public double TotalPct;
            public ProgressReport Owner;

            internal void ReportProgress(long value)
            {
                // Value is clamped to 0..TotalValue and then scaled, e.g. TotalValue 200, TotalPct
                // 50 and value 80 give 80 * 50 / 200 = 20.
                this.Progress.Weight = Math.Max(Math.Min(value, this.TotalValue), 0) * this.TotalPct / this.TotalValue;

                var sum = this.Owner.timelineReports.Sum(x => x.Weight);
                // The cast truncates, so a sum of 19.9 prints as 19.
                this.Owner.ReportPct((int)sum);
            }
        }
    }
}
