namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    /// <summary>
    /// Group statistics row whose Operator is kept as text.
    /// </summary>
    public class SourceDbGroupStatistics
    {
        public int GroupStatisticsId { get; set; }
        public string Operator { get; set; }
    }
}
