/*
 * Maps one StatisticsGroup row. Sql selects eight columns, and the object[] constructor assigns
 * them by position to the first eight properties. The class also carries statistics log properties
 * that are not part of Sql and that the row constructor never sets. Callers needing those values
 * must assign them separately.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    public class SourceDbStatisticsGroup
    {
        public int StatisticsGroupId { get; set; }
        public string Name { get; set; }
        public int DisplayOrder { get; set; }
        public int StatisticsGroupType { get; set; }
        public int? GraphType { get; set; }
        public int GroupBy { get; set; }
        public int UpdatedTimestamp { get; set; }
        public int? TimelineId { get; set; }

        public const string Sql = "SELECT [StatisticsGroupId], [Name], [DisplayOrder], [StatisticsGroupType], [GraphType], [GroupBy], [UpdatedTimestamp], [TimelineId] FROM [StatisticsGroup]";

        // The statistics log columns (SourceDatabaseReader.StatisticsTimesheetsShortcuts.cs ReadStatistics).
        public int TimelineGroup { get; set; }
        /// <summary>
        /// Through the row constructor these keep their defaults: StartTime stays
        /// DateTime.MinValue, Tag and Note stay null, and the integers stay 0.
        /// </summary>
        public System.DateTime StartTime { get; set; }
        public int Duration { get; set; }
        public string Tag { get; set; }
        public string Note { get; set; }
        public int ClockTowerStatus { get; set; }
        public int LogTime { get; set; }
        public int ClassificationLevelId { get; set; }

        public SourceDbStatisticsGroup()
        {
        }

        public SourceDbStatisticsGroup(object[] row)
        {
            StatisticsGroupId = (int)row[0];
            Name = (string)row[1];
            DisplayOrder = (int)row[2];
            StatisticsGroupType = (int)row[3];
            GraphType = (int?)row[4];
            GroupBy = (int)row[5];
            UpdatedTimestamp = (int)row[6];
            // row[7] is the eighth and last Sql column. A shorter row throws
            // IndexOutOfRangeException here, after the earlier properties are already set.
            TimelineId = (int?)row[7];
        }
    }
}
