using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timing;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// The members the reader's files call and no file holds: the password derivation, and the
    /// names under which the files open their connection, time their work and convert row values,
    /// each pointed at the one member that does it.
    /// </summary>
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Derives the database password: DES over the UTF-8 bytes of password and salt, keyed by
        /// the hex key ("0x..."), as upper-case hex. The same input always gives the same output.
        /// </summary>
        private static string EncryptPassword(string password, string salt, string key)
        {
            var keyBytes = Enumerable.Range(0, (key.Length - 2) / 2).Select(i => Convert.ToByte(key.Substring(2 + 2 * i, 2), 16)).ToArray();
            using (var des = DES.Create())
            using (var encryptor = des.CreateEncryptor(keyBytes, keyBytes))
            {
                var plain = Encoding.UTF8.GetBytes(password + salt);
                return BitConverter.ToString(encryptor.TransformFinalBlock(plain, 0, plain.Length)).Replace("-", string.Empty);
            }
        }

        /// <summary>The display order of one timeline (MigrationStartupService orders the timelines by it).</summary>
        public int ReadTimelineOrder(int timelineId, CancellationToken cancellationToken)
        {
            using (Operation.Time($"{nameof(SourceDatabaseReader)}.{nameof(ReadTimelineOrder)}"))
            using (var connection = OpenConnection(cancellationToken))
                return connection.ExecuteScalar<int>("SELECT [DisplayOrder] FROM [Timeline] WHERE [Id] = @timelineId", new { timelineId });
        }

        private SqlCeConnection OpenSourceConnection(CancellationToken cancellationToken) => OpenConnection(cancellationToken);

        /// <summary>The connection the last OpenConnection opened (GetAllGroups in SourceDatabaseReader.ServerGroups.cs queries through it).</summary>
        private SqlCeConnection Connection { get; set; }

        private SourceDatabaseReader Database => this;

        private static class Logger
        {
            public static IDisposable BeginApiCall(string text = null) => Operation.Time(text ?? nameof(SourceDatabaseReader));
        }

        private static class CommandFactory
        {
            public static IDisposable BeginScope(string name, object state) => Operation.Time(name);
        }

        private static class DbTransactions
        {
            public static IDisposable Begin(string name, object state) => Operation.Time(name);
        }

        private static class FinkitLog
        {
            public static class Stopwatch
            {
                public static IDisposable StartIfVerbose(string name) => Operation.Time(name);
            }
        }

        private static class ObjectConversion
        {
            public static T To<T>(object value) => value == null ? default(T) : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        private static class SqlCeString
        {
            public static string AsLiteral(string value) => "'" + value.Replace("'", "''") + "'";
        }

        private static class SqlCeUtil
        {
            public static IEnumerable<object[]> EnumerateReader(SqlCeConnection connection, string sql, params KeyValuePair<string, object>[] parameters) =>
                connection.ExecuteQuery(sql, parameters);
        }

        private static class SqlCommandFactory
        {
            /// <summary>Runs the SQL held in the migrator's embedded resource of that name.</summary>
            public static IEnumerable<object[]> ExecuteQuery(SqlCeConnection connection, string resourceName)
            {
                var assembly = typeof(SourceDatabaseReader).Assembly;
                var name = assembly.GetManifestResourceNames().FirstOrDefault(x => x.EndsWith(resourceName, StringComparison.Ordinal))
                           ?? throw new InvalidOperationException($"The query resource '{resourceName}' is missing.");
                using (var reader = new StreamReader(assembly.GetManifestResourceStream(name)))
                    return connection.ExecuteQuery(reader.ReadToEnd());
            }
        }

        private static class NullableValueConverter
        {
            public static string GetValue(object value, string defaultValue) => value?.ToString() ?? defaultValue;
        }

        private static class SourceDatabase
        {
            public static string GetStringFromDateTime(long utcTicks) => new DateTime(utcTicks, DateTimeKind.Utc).ToString("o", CultureInfo.InvariantCulture);
        }

        private static class SourceDatabaseNames
        {
            public const string FixedLists = "FixedLists";
            public const string SourseActivity = "SourseActivity";
        }

        private static class MovesNameData
        {
            public const string XL_AS_FROM_SOURCES = "";
        }

        private static class SourceStatisticsQueries
        {
            public static readonly string GetGroupStatistics =
                "SELECT [TimelineGroup], [StartTime], [Duration], [Tag], [ClockTowerStatus], [LogTime], [Note], [ClassificationLevelId] FROM [GroupStatisticsLog]";
        }

        private static class SourceTimesheetQueries
        {
            public const string Get = "SELECT [Data] FROM [Timesheet]";
        }

        private static class SourceShortcutQueries
        {
            public const string Get = "SELECT [Data] FROM [TagShortcut]";
        }

        private static class DatabaseQueries
        {
            public const string GetAllServers = "SELECT [Data], [Id] FROM [ServerDocument]";
            public const string GetAllTagSources = "SELECT [Data], [Id] FROM [TagSourceInstance]";
            public const string GetAllTagSourcesCacheDocuments = "SELECT [Data], [TagSourceInstanceId] FROM [TagSourceInstanceCache]";
            public const string GetAllTagShortcuts = "SELECT [Data] FROM [TagShortcut]";
        }

        /// <summary>Rows of tag heap id and id list ("[1 , 2]") grouped into id to tag ids.</summary>
        private sealed class TagHeapTagIds
        {
            public static readonly TagHeapTagIds Instance = new TagHeapTagIds();

            public KeyValuePair<int, int[]> ReadRow(object[] row) =>
                new KeyValuePair<int, int[]>(Convert.ToInt32(row[0]), ParseIds(row[1] as string));

            public int GetTagHeapId(KeyValuePair<int, int[]> item) => item.Key;

            public int GetGroupTagHeapId(IGrouping<int, KeyValuePair<int, int[]>> group) => group.Key;

            public int[] GetOrderedTagIds(IGrouping<int, KeyValuePair<int, int[]>> group) =>
                group.SelectMany(x => x.Value).OrderBy(x => x).ToArray();

            public static int[] ParseIds(string list) =>
                (list ?? string.Empty).Trim('[', ']').Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
        }

        private static class TagHeapIds
        {
            public static int Parse(string tagHeapId) => int.Parse(tagHeapId, CultureInfo.InvariantCulture);
        }

        private static class FileItemLists
        {
            public static bool IsEmpty(string fileItemList) => string.IsNullOrEmpty(fileItemList);
        }

        private static class TagLists
        {
            public static int? FirstTagId(string tagList) => TagHeapTagIds.ParseIds(tagList).Cast<int?>().FirstOrDefault();
        }

        private static class SelectedTagIds
        {
            public static int[] Get(Dictionary<int, int[]> selectedTagIds, string tagHeapId) =>
                selectedTagIds.TryGetValue(TagHeapIds.Parse(tagHeapId), out var ids) ? ids : new int[0];
        }
    }

    internal static class SourceSequenceExtensions
    {
        public static string MakeString(this IEnumerable<string> values, string prefix, string separator, string suffix) =>
            prefix + string.Join(separator, values) + suffix;

        public static int ParseInt(this object value) => Convert.ToInt32(value, CultureInfo.InvariantCulture);

        public static string ParseString(this object value) => Convert.ToString(value, CultureInfo.InvariantCulture);

        public static bool ParseBool(this object value) => Convert.ToBoolean(value, CultureInfo.InvariantCulture);

        public static string AsStringOrNull(this object value) => value?.ToString();

        public static DateTime? ParseTimestampOrNull(this object value) => value == null ? (DateTime?)null : Convert.ToDateTime(value, CultureInfo.InvariantCulture);

        public static int AsInt(this object value) => Convert.ToInt32(value, CultureInfo.InvariantCulture);

        public static string AsString(this object value) => value?.ToString();

        public static DateTime AsUtcTime(this object value) => DateTime.SpecifyKind(Convert.ToDateTime(value, CultureInfo.InvariantCulture), DateTimeKind.Utc);
    }
}
