/*
 * Maps one Statistics row. The object[] constructor reads the seven columns by position in the
 * order Sql lists them. Each cast is an unboxing cast, so every column must arrive boxed as
 * exactly the declared type.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    public class SourceDbStatistics
    {
        public int StatisticsId { get; set; }
        public string Name { get; set; }
        public int Color { get; set; }
        public bool IsVisible { get; set; }
        public string StatisticsType { get; set; }
        public int StatisticsGroupId { get; set; }
        public int? TimelineId { get; set; }

        public const string Sql = "SELECT [StatisticsId], [Name], [Color], [IsVisible], [StatisticsType], [StatisticsGroupId], [TimelineId] FROM [Statistics]";

        public SourceDbStatistics()
        {
        }

        public SourceDbStatistics(object[] row)
        {
            // Unboxing needs an exact match: a long or short in row[0] throws InvalidCastException
            // instead of converting.
            StatisticsId = (int)row[0];
            Name = (string)row[1];
            Color = (int)row[2];
            IsVisible = (bool)row[3];
            StatisticsType = (string)row[4];
            StatisticsGroupId = (int)row[5];
            TimelineId = (int?)row[6];
        }
    }
}
