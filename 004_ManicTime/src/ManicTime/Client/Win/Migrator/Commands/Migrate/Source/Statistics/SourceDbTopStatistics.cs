/*
 * Maps one TopStatistics row: how many top entries to show, their type and an optional folder. It
 * is read by position in the column order of Sql.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    public class SourceDbTopStatistics
    {
        public int TopStatisticsId { get; set; }
        public int TopCount { get; set; }
        public string TopType { get; set; }
        public int? FolderId { get; set; }

        public const string Sql = "SELECT [TopStatisticsId], [TopCount], [TopType], [FolderId] FROM [TopStatistics]";

        public SourceDbTopStatistics()
        {
        }

        public SourceDbTopStatistics(object[] row)
        {
            TopStatisticsId = (int)row[0];
            TopCount = (int)row[1];
            TopType = (string)row[2];
            // A null FolderId means the row names no folder.
            FolderId = (int?)row[3];
        }
    }
}
