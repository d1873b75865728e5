/*
 * Describes a saved timesheet: its date range, total, column, timeline and rounding view settings,
 * plus a filter and a name. Sql reads only the Data column of the Timesheet table. The row
 * constructor fills every property from that single JSON value, using the shared serializer
 * settings.
 */
using Finkit.ManicTime.Shared.TimeSheet;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public class SourceTimeSheet
    {
        public SourceDateRangeViewSave DateRangeViewSave { get; set; }
        public TotalType TotalByViewSave { get; set; }
        public SourceColumnsViewSave ColumnsViewSave { get; set; }
        public SourceTimelineSelectViewSave TimelineSelectViewSave { get; set; }
        public SourceRoundViewSave RoundViewSave { get; set; }
        public string Filter { get; set; }
        public bool UseTimeFormat { get; set; }
        public string Name { get; set; }
        public string NameTranslationKey { get; set; }

        public const string Sql = "SELECT [Data] FROM [Timesheet]";

        public SourceTimeSheet()
        {
        }

        /// <summary>A row holds the timesheet as JSON in its first column.</summary>
        public SourceTimeSheet(object[] row)
        {
            // PopulateObject sets only the properties present in the JSON; the rest keep their
            // defaults. Nested view objects stay null when missing, and row[0] must be a string.
            Newtonsoft.Json.JsonConvert.PopulateObject((string)row[0], this, JsonSettingsProvider.GetSettings());
        }
    }
}
