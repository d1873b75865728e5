/*
 * Holds one immutable pair of a key and an integer report group type. A group statistic lists
 * these pairs in its GroupKeys.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    public class StatisticsGroupKeyDto
    {
        private readonly string key;
        private readonly int reportGroupType;

        public string Key => key;
        public int ReportGroupType => reportGroupType;

        public StatisticsGroupKeyDto(string key, int reportGroupType) =>
            (this.key, this.reportGroupType) =
            (key, reportGroupType);
            }
    }
