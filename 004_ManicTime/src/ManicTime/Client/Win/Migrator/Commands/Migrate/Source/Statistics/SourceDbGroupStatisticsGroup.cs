/*
 * Maps one GroupStatisticsGroup row. The constructor reads its four columns by position in the
 * order Sql lists them, and GroupStatisticsId points back to a GroupStatistics row.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    public class SourceDbGroupStatisticsGroup
    {
        public int GroupStatisticsGroupId { get; set; }
        public int GroupStatisticsId { get; set; }
        public int? GroupId { get; set; }
        public int? FolderId { get; set; }

        public const string Sql = "SELECT [GroupStatisticsGroupId], [GroupStatisticsId], [GroupId], [FolderId] FROM [GroupStatisticsGroup]";

        public SourceDbGroupStatisticsGroup()
        {
        }

        public SourceDbGroupStatisticsGroup(object[] row)
        {
            GroupStatisticsGroupId = (int)row[0];
            GroupStatisticsId = (int)row[1];
            // GroupId and FolderId are nullable, so a row may leave either unset.
            GroupId = (int?)row[2];
            FolderId = (int?)row[3];
        }
    }
}
