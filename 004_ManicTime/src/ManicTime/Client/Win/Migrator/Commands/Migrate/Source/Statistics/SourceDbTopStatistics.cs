namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    /// <summary>
    /// Top statistics row with a count, a type as text and an optional folder.
    /// </summary>
    public class SourceDbTopStatistics
    {
        public int TopStatisticsId { get; set; }
        public int TopCount { get; set; }
        public string TopType { get; set; }
        public int? FolderId { get; set; }
    }
}
