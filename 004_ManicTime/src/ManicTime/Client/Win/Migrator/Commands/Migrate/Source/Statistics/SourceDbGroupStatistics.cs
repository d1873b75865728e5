/*
 * Maps one row of the GroupStatistics table. Sql names three columns, and the object[] constructor
 * reads them by position. The column order in Sql and the index order in the constructor must stay
 * the same, or values land in the wrong properties.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    public class SourceDbGroupStatistics
    {
        public int GroupStatisticsId { get; set; }
        public string Operator { get; set; }

        public const string Sql = "SELECT [GroupStatisticsId], [Operator], [GroupKey] FROM [GroupStatistics]";

        public string GroupKey { get; set; }

        public SourceDbGroupStatistics()
        {
        }

        public SourceDbGroupStatistics(object[] row)
        {
            GroupStatisticsId = (int)row[0];
            Operator = (string)row[1];
            GroupKey = (string)row[2];
        }
    }
}
