/*
 * Holds a saved timesheet date range: its range type and the From and To integers.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
	public class SourceDateRangeViewSave
	{
		public SourceDateRangeType DateRangeType { get; set; }
		public int From { get; set; }
		public int To { get; set; }
	}
}
