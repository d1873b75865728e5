using System;
using System.Collections.Generic;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timelines;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Entry
{
    public static class SourceActivityTags
    {
        public const string TableName = "ActivityTag";
    }

    /// <summary>An activity's type, loaded by id on demand.</summary>
    public class SourceActivityType
    {
        public int Id { get; }
        public string Name { get; }

        public SourceActivityType(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public static string GetSql() => "SELECT [Id], [Name] FROM [ActivityType] WHERE [Id] IN @ids";

        public static SourceActivityType Parse(object[] row) => new SourceActivityType((int)row[0], (string)row[1]);
    }

    public static class SourceActivityMapper
    {
        /// <summary>Maps a row of SourceActivity.Sql; the stored times are taken as UTC.</summary>
        public static SourceActivity Map(object[] row, List<string> tags, TimelineCache<int, SourceActivityType> activityTypes)
        {
            var activityType = row[7] == null ? null : activityTypes.Get((int)row[7]);
            return new SourceActivity((int)row[0], (string)row[1], (int?)row[2], (int?)row[3],
                AsUtc(row[4]), AsUtc(row[5]), (string)row[6], tags.ToArray(), activityType);
        }

        private static DateTimeOffset AsUtc(object value) =>
            new DateTimeOffset(DateTime.SpecifyKind((DateTime)value, DateTimeKind.Unspecified), TimeSpan.Zero);
    }
}
