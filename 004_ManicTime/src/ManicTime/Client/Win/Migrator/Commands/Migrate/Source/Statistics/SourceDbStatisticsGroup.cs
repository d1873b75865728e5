namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    /// <summary>
    /// Statistics group row; GraphType and TimelineId may be null in the source data.
    /// </summary>
    public class SourceDbStatisticsGroup
    {
        public int StatisticsGroupId { get; set; }
        public string Name { get; set; }
        public int DisplayOrder { get; set; }
        public int StatisticsGroupType { get; set; }
        public int? GraphType { get; set; }
        public int GroupBy { get; set; }
        /// <summary>
        /// UpdatedTimestamp is held as an int, not a DateTime.
        /// </summary>
        public int UpdatedTimestamp { get; set; }
        public int? TimelineId { get; set; }
    }
}
