/*
 * Holds a timesheet view's saved rounding settings, with the mode given by the shared
 * RoundingOption type.
 */
using Finkit.ManicTime.Shared.TimeSheet;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public class SourceRoundViewSave
    {
        public bool EnableRounding { get; set; }
        public int RoundingPrecision { get; set; }
        public RoundingOption RoundingOption { get; set; }
        public bool NeverRoundToZero { get; set; }
    }
}
