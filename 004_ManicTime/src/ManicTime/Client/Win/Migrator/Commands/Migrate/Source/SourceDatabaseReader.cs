/*
 * Reads a SQL Server CE source database, opened with an optional password, and turns its tables
 * and Settings rows into Source* objects for the migrator. Each database read opens its own
 * connection through OpenSourceConnection. Every query checks the cancellation token before it
 * runs, and row-by-row reads check it again for each row. Most reads are wrapped in an
 * Operation.Time scope named after the class and method. Timelines, folders by timeline and groups
 * by id can instead come from a JSON export file when the migrate commands set a static path, and
 * then no connection is opened. Methods written with yield return run lazily, so their connection
 * opens only when enumeration starts and stays open until it finishes or is disposed.
 */
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Threading;
using Autofac;
using Finkit.ManicTime.Shared.Database;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.BlacklistItems;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Entry;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Export;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Folders;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Groups;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Locations;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.PinnedTags;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ActivityStats;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.InputDevices;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timelines;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timing;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Built once in the constructor and reused for every connection this reader opens. It
        /// holds the quoted file path and, when one was given, the transformed password.
        /// </summary>
        private readonly string connectionString;

        /// <summary>
        /// Null, empty and whitespace-only passwords all count as no password. For example, path
        /// C:\My Data\a.sdf with a blank password gives Data Source="C:\My Data\a.sdf" with no
        /// Password key; the quotes keep the space in the path intact.
        /// </summary>
        public SourceDatabaseReader(string databasePath, string databasePassword)
        {
            // A non-blank password is passed through EncryptPassword with two fixed arguments, and
            // the fixed suffix is appended to that result before it becomes the Password value.
            connectionString = $@"Data Source=""{databasePath}""" +
                               (string.IsNullOrWhiteSpace(databasePassword)
                                   ? string.Empty
                                   : $@";Password={EncryptPassword(databasePassword, "sqlcecomm", "0x7363636F6D6D6F6E")}sqlcecomm");
        }

        /// <summary>
        /// Reads the single Settings row keyed StorageSettings and deserializes its JSON text whole
        /// into the settings object.
        /// </summary>
        public SourceDatabaseSettings GetDatabaseSettings(CancellationToken cancellationToken)
        {
            using (Operation.Time($"{nameof(SourceDatabaseReader)}.{nameof(GetDatabaseSettings)}"))
            using (var connection = OpenSourceConnection(cancellationToken))
            {
                const string sql = "SELECT [Value] FROM [Settings] WHERE [ItemKey] = 'StorageSettings'";
                cancellationToken.ThrowIfCancellationRequested();
                var document = connection.ExecuteScalar<string>(sql);
                // When the query yields no value, the caller gets null rather than a default
                // settings object.
                if (document == null) return null;
                return JsonConvert.DeserializeObject<SourceDatabaseSettings>(document, JsonSettingsProvider.GetSettings());
            }
        }

        /// <summary>
        /// When MigrateTimelinesCommand holds an import file path, timelines come from that export
        /// through a container built just for this call, and no database connection is opened.
        /// Otherwise they are mapped from the rows of SourceTimeline.Sql.
        /// </summary>
        public IEnumerable<SourceTimeline> GetTimelines(CancellationToken cancellationToken)
        {
            if (MigrateTimelinesCommand.ImportTimelinesAndFoldersFromJsonFile != null)
            {
                using var container = new ContainerBuilder()
                    .RegisterTimelineAndFolderReaders()
                    .Build();
                var exportReader = container.Resolve<ISourceTimelineAndFolderReader>();
                var file = MigrateTimelinesCommand.ImportTimelinesAndFoldersFromJsonFile;
                return SourceTimelineMapper.GetTimelines(exportReader, file, cancellationToken);
            }

            using (Operation.Time($"{nameof(SourceDatabaseReader)}.{nameof(GetTimelines)}"))
            using (var connection = OpenSourceConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                var readTimelines = connection.ExecuteReader(SourceTimeline.Sql);
                return SourceTimelineMapper.GetTimelines(readTimelines, cancellationToken);
            }
        }

        /// <summary>
        /// On the import-file path the export is handed to SourceFolderMapper and timelineId is not
        /// used in this method. On the database path only folders whose TimelineId matches are
        /// read.
        /// </summary>
        public IEnumerable<SourceFolder> GetFolders(int timelineId, CancellationToken cancellationToken)
        {
            if (MigrateTimelinesCommand.ImportTimelinesAndFoldersFromJsonFile != null)
            {
                using var container = new ContainerBuilder()
                    .RegisterTimelineAndFolderReaders()
                    .Build();
                var exportReader = container.Resolve<ISourceTimelineAndFolderReader>();
                var exportFilePath = MigrateTimelinesCommand.ImportTimelinesAndFoldersFromJsonFile;
                return SourceFolderMapper.GetFolders(exportReader, exportFilePath, cancellationToken);
            }

            using (Operation.Time($"{nameof(SourceDatabaseReader)}.{nameof(GetFolders)}"))
            using (var connection = OpenSourceConnection(cancellationToken))
            {
                // SqlSelectFromFolders has to end in whitespace, because WHERE is appended to it
                // without a separating space.
                var sql = SourceFolder.SqlSelectFromFolders + $"WHERE [TimelineId] = @timelineId";
                cancellationToken.ThrowIfCancellationRequested();
                var rows = connection.ExecuteReader(sql, new { timelineId });
                return SourceFolderMapper.GetFolders(rows, cancellationToken);
            }
        }

        /// <summary>
        /// Unlike the timeline overload, this lookup by id always queries the database, even when
        /// an import file is set. The array is passed as the folderIds parameter that fills the IN
        /// list.
        /// </summary>
        public IEnumerable<SourceFolder> GetFolders(int[] folderIds, CancellationToken cancellationToken)
        {
            using (Operation.Time($"{nameof(SourceDatabaseReader)}.{nameof(GetFolders)}"))
            using (var connection = OpenSourceConnection(cancellationToken))
            {
                var sql = SourceFolder.SqlSelectFromFolders + $"WHERE [Id] IN @folderIds";
                cancellationToken.ThrowIfCancellationRequested();
                var rows = connection.ExecuteReader(sql, new { folderIds = folderIds });
                return SourceFolderMapper.GetFolders(rows, cancellationToken);
            }
        }

        /// <summary>
        /// Works like the id overload but matches on the [Key] column, and it also never reads the
        /// import file.
        /// </summary>
        public IEnumerable<SourceFolder> GetFolders(string[] folderKeys, CancellationToken cancellationToken)
        {
            using (Operation.Time($"{nameof(SourceDatabaseReader)}.{nameof(GetFolders)}"))
            using (var connection = OpenSourceConnection(cancellationToken))
            {
                var sql = SourceFolder.SqlSelectFromFolders + $"WHERE [Key] IN @folderKeys";
                cancellationToken.ThrowIfCancellationRequested();
                var rows = connection.ExecuteReader(sql, new { folderKeys = folderKeys });
                return SourceFolderMapper.GetFolders(rows, cancellationToken);
            }
        }

        /// <summary>
        /// When MigrateGroupsCommand holds an import file, groups come from that export through the
        /// timeline-and-folder reader registration, and groupIds is not used in this method.
        /// Otherwise only rows whose Id is in groupIds are read.
        /// </summary>
        public IEnumerable<SourceGroup> GetGroups(int[] groupIds, CancellationToken cancellationToken)
        {
            if (MigrateGroupsCommand.ImportGroupsJsonFile != null)
            {
                using var container = new ContainerBuilder()
                    .RegisterTimelineAndFolderReaders()
                    .Build();
                var exportReader = container.Resolve<ISourceTimelineAndFolderReader>();
                var file = MigrateGroupsCommand.ImportGroupsJsonFile;
                return SourceGroupMapper.GetGroups(exportReader, file, cancellationToken);
            }

            using (Operation.Time($"{nameof(SourceDatabaseReader)}.{nameof(GetGroups)}"))
            using (var connection = OpenSourceConnection(cancellationToken))
            {
                // As with folders, SourceGroup.Sql has to end in whitespace for the appended WHERE
                // clause to parse.
                var sql = SourceGroup.Sql + "WHERE [Id] IN @groupIds";
                cancellationToken.ThrowIfCancellationRequested();
                var rows = connection.ExecuteReader(sql, new { groupIds = groupIds });
                return SourceGroupMapper.GetGroups(rows, cancellationToken);
            }
        }

        /// <summary>
        /// This key-based group lookup reads the database whether or not a groups import file is
        /// set.
        /// </summary>
        public IEnumerable<SourceGroup> GetGroups(string[] groupKeys, CancellationToken cancellationToken)
        {
            using (Operation.Time($"{nameof(SourceDatabaseReader)}.{nameof(GetGroups)}"))
            using (var connection = OpenSourceConnection(cancellationToken))
            {
                var sql = SourceGroup.Sql + "WHERE [Key] IN @groupKeys";
                cancellationToken.ThrowIfCancellationRequested();
                var rows = connection.ExecuteReader(sql, new { groupKeys = groupKeys });
                return SourceGroupMapper.GetGroups(rows, cancellationToken);
            }
        }

        /// <summary>
        /// As an iterator, nothing runs here until the caller starts enumerating, not even opening
        /// the connection. The connection closes once enumeration ends or the enumerator is
        /// disposed.
        /// </summary>
        public IEnumerable<SourceGroupList> GetGroupLists(
            int[] groupListIds,
            CancellationToken cancellationToken)
        {
            using (Operation.Time($"{nameof(SourceDatabaseReader)}.{nameof(GetGroupLists)}"))
            using (var connection = OpenSourceConnection(cancellationToken))
            {
                var sql = SourceGroupList.Sql + "WHERE [Id] IN @groupListIds";
                cancellationToken.ThrowIfCancellationRequested();
                var rows = connection.ExecuteReader(sql, new { groupListIds = groupListIds });
                // Each row is mapped by SourceGroupListMapper.Map as it is reached, so the group
                // lists are never collected in memory first.
                foreach (var row in rows)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    yield return SourceGroupListMapper.Map(row);
                }
            }
        }

        /// <summary>
        /// Counts activity rows whose TimelineId matches, so a timeline with no activities gives 0.
        /// The id is an int, so it appears in the SQL text as a plain number.
        /// </summary>
        public int CountActivities(int timelineId, CancellationToken cancellationToken)
        {
            using (Operation.Time($"{nameof(SourceDatabaseReader)}.{nameof(CountActivities)}"))
            using (var connection = OpenSourceConnection(cancellationToken))
            {
                var sql = $"SELECT count(1) FROM [{SourceActivity.TableName}] WHERE [TimelineId] = {timelineId}";
                cancellationToken.ThrowIfCancellationRequested();
                return connection.ExecuteScalar<int>(sql);
            }
        }

        /// <summary>
        /// Streams a timeline's activities, each with its tag values. It walks two ordered result
        /// sets side by side rather than running one tag query per activity. The connection stays
        /// open for the whole walk, because the activity-type loader below queries through it.
        /// </summary>
        public IEnumerable<SourceActivity> GetActivities(int timelineId, CancellationToken cancellationToken)
        {
            using (Operation.Time($"{nameof(SourceDatabaseReader)}.{nameof(GetActivities)}"))
            using (var connection = OpenSourceConnection(cancellationToken))
            {
                // Ordering by StartTime and then Id gives every activity a fixed position. The tag
                // query below sorts the same way, so both readers visit activities in the same
                // sequence, and the merge loop depends on that.
                var actSql = SourceActivity.Sql + $" WHERE [TimelineId] = {timelineId} ORDER BY [StartTime], [Id]";
                // The join limits tags to activities of this timeline, so the tag reader never holds
                // rows for other timelines, and gives them in the activities' order.
                var actTagSql =
                    $"SELECT t.[ActivityInfoId], t.[TagValue] FROM [{SourceActivityTags.TableName}] t JOIN [{SourceActivity.TableName}] a " +
                    $"ON a.[Id] = t.[ActivityInfoId] WHERE a.[TimelineId] = {timelineId} ORDER BY a.[StartTime], a.[Id]";
                // The cache is given a loader that runs SourceActivityType.GetSql on this same
                // connection, with the requested ids as the ids parameter, and
                // SourceActivityType.Parse to turn the rows into objects. The mapper receives the
                // cache for each activity.
                var sourceActivityTypeCache = new TimelineCache<int, SourceActivityType>(
                    cancellationToken,
                    ids => connection.ExecuteReader(SourceActivityType.GetSql(), new { ids }),
                    SourceActivityType.Parse);
                cancellationToken.ThrowIfCancellationRequested();
                // Both enumerators stay open at the same time and are disposed together when the
                // iterator ends, including when the caller stops enumerating early.
                using (var actReader = connection.ExecuteReader(actSql).GetEnumerator())
                using (var tagReader = connection.ExecuteReader(actTagSql).GetEnumerator())
                {
                    // Each reader is primed with one row before the loop. hasActRow and hasTagRow
                    // record whether that reader's Current holds a valid row.
                    var hasActRow = actReader.MoveNext();
                    var hasTagRow = tagReader.MoveNext();
                    // One pass per activity row; the tag reader only ever moves forward, so the
                    // total work is one read of each result set.
                    while (hasActRow)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        var row = actReader.Current;
                        var actId = (int) row[0];
                        // A fresh list for each activity means an activity with no tag rows is
                        // mapped with an empty list rather than null.
                        var tags = new List<string>();
                        // Consumes tag rows while they belong to the current activity. For
                        // example, with activities 5 then 7 and tag rows (5,a), (5,b), (7,c),
                        // activity 5 collects a and b. The loop then stops at (7,c) without
                        // advancing, and activity 7 takes c on the next pass.
                        while (hasTagRow)
                        {
                            var tagRow = tagReader.Current;
                            var tagActId = (int) tagRow[0];
                            var tagValue = (string) tagRow[1];
                            // A tag row for another activity is left as Current for a later pass.
                            // Because both queries share one order, a different id here means the
                            // current activity has no more tags.
                            if (tagActId != actId) break;
                            tags.Add(tagValue);
                            hasTagRow = tagReader.MoveNext();
                        }

                        // Mapping happens before the activity reader advances, so row still holds
                        // this activity's columns when Map reads them.
                        yield return SourceActivityMapper.Map(row, tags, sourceActivityTypeCache);
                        hasActRow = actReader.MoveNext();
                    }
                }
            }
        }

        /// <summary>
        /// Opens and closes a connection and runs no query. Any error from opening, such as a
        /// rejected password, reaches the caller. Returning normally means the file opened with the
        /// configured connection string.
        /// </summary>
        public void AssertPassword(CancellationToken cancellationToken)
        {
            using (var connection = OpenSourceConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Each row is built into a SourceDbGroupStatistics object, and rows whose GroupKey comes
        /// out null are skipped. Only statistics tied to a group key reach the caller.
        /// </summary>
        public IEnumerable<SourceDbGroupStatistics> GetGroupStatistics(CancellationToken cancellationToken)
        {
            using (Operation.Time($"{nameof(SourceDatabaseReader)}.{nameof(GetGroupStatistics)}"))
            using (var connection = OpenSourceConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                const string gsSql = SourceDbGroupStatistics.Sql;
                var gsResult = connection.ExecuteReader(gsSql);
                foreach (var gsRow in gsResult.NotNull())
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var gs = new SourceDbGroupStatistics(gsRow);
                    // Skipping happens after construction, so the constructor still runs on rows
                    // that have no group key.
                    if (gs.GroupKey == null) continue;
                    yield return gs;
                }
            }
        }

        /// <summary>
        /// Like the other statistics readers, this yields one object per row, built straight from
        /// that row with no filtering.
        /// </summary>
        public IEnumerable<SourceDbTopStatistics> GetTopStatistics(CancellationToken cancellationToken)
        {
            using (Operation.Time($"{nameof(SourceDatabaseReader)}.{nameof(GetTopStatistics)}"))
            using (var connection = OpenSourceConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                const string sql = SourceDbTopStatistics.Sql;
                var result = connection.ExecuteReader(sql);
                foreach (var row in result.NotNull())
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    yield return new SourceDbTopStatistics(row);
                }
            }
        }

        /// <summary>
        /// Rows from SourceDbGroupStatisticsGroup.Sql are wrapped one by one as the caller
        /// enumerates them, and cancellation is checked before each one.
        /// </summary>
        public IEnumerable<SourceDbGroupStatisticsGroup> GetGroupStatisticsGroup(CancellationToken cancellationToken)
        {
            using (Operation.Time($"{nameof(SourceDatabaseReader)}.{nameof(GetGroupStatisticsGroup)}"))
            using (var connection = OpenSourceConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                const string sql = SourceDbGroupStatisticsGroup.Sql;
                var result = connection.ExecuteReader(sql);
                foreach (var row in result.NotNull())
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    yield return new SourceDbGroupStatisticsGroup(row);
                }
            }
        }

        /// <summary>
        /// Lazily yields one SourceDbStatistics per row of its query. The connection stays open
        /// until the caller finishes enumerating.
        /// </summary>
        public IEnumerable<SourceDbStatistics> GetStatistics(CancellationToken cancellationToken)
        {
            using (Operation.Time($"{nameof(SourceDatabaseReader)}.{nameof(GetStatistics)}"))
            using (var connection = OpenSourceConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                const string sql = SourceDbStatistics.Sql;
                var result = connection.ExecuteReader(sql);
                foreach (var row in result.NotNull())
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    yield return new SourceDbStatistics(row);
                }
            }
        }

        /// <summary>
        /// Follows the same per-row pattern for statistics groups, and no row is skipped.
        /// </summary>
        public IEnumerable<SourceDbStatisticsGroup> GetStatisticsGroups(CancellationToken cancellationToken)
        {
            using (Operation.Time($"{nameof(SourceDatabaseReader)}.{nameof(GetStatisticsGroups)}"))
            using (var connection = OpenSourceConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                const string sql = SourceDbStatisticsGroup.Sql;
                var result = connection.ExecuteReader(sql);
                foreach (var row in result.NotNull())
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    yield return new SourceDbStatisticsGroup(row);
                }
            }
        }

        /// <summary>
        /// Yields one SourceTimeSheet per row of SourceTimeSheet.Sql. As an iterator, nothing is
        /// read until enumeration begins.
        /// </summary>
        public IEnumerable<SourceTimeSheet> GetTimesheets(CancellationToken cancellationToken)
        {
            using (Operation.Time($"{nameof(SourceDatabaseReader)}.{nameof(GetTimesheets)}"))
            using (var connection = OpenSourceConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                var result = connection.ExecuteReader(SourceTimeSheet.Sql);
                foreach (var row in result.NotNull())
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    yield return new SourceTimeSheet(row);
                }
            }
        }

        /// <summary>
        /// Tag shortcuts are read the same lazy way, one object per row, with a cancellation check
        /// before each.
        /// </summary>
        public IEnumerable<SourceTagShortcut> GetTagShortcuts(CancellationToken cancellationToken)
        {
            using (Operation.Time($"{nameof(SourceDatabaseReader)}.{nameof(GetTagShortcuts)}"))
            using (var connection = OpenSourceConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                var result = connection.ExecuteReader(SourceTagShortcut.Sql);
                foreach (var row in result.NotNull())
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    yield return new SourceTagShortcut(row);
                }
            }
        }

        /// <summary>
        /// Unlike the other settings reads, this one first deserializes the JSON into a document
        /// type. SourcePinnedTagsMapper.Map then turns that document into the returned array.
        /// </summary>
        public SourcePinnedTag[] GetPinnedTags(CancellationToken cancellationToken)
        {
            using (Operation.Time($"{nameof(SourceDatabaseReader)}.{nameof(GetPinnedTags)}"))
            using (var connection = OpenSourceConnection(cancellationToken))
            {
                const string sql = "SELECT [Value] FROM [Settings] WHERE [ItemKey] = 'PinnedTags'";
                cancellationToken.ThrowIfCancellationRequested();
                var document = connection.ExecuteScalar<string>(sql);
                // When no PinnedTags value exists, the result is null rather than an empty array.
                if (document == null) return null;
                var parsedDocument = JsonConvert.DeserializeObject<SourcePinnedTagsDocument>(document, JsonSettingsProvider.GetSettings());
                return SourcePinnedTagsMapper.Map(parsedDocument);
            }
        }

        /// <summary>
        /// Reads the LastActiveTagController Settings row and deserializes it directly. It returns
        /// null when the query yields no value.
        /// </summary>
        public SourceLastActiveTagController GetLastActiveTagController(CancellationToken cancellationToken)
        {
            using (Operation.Time($"{nameof(SourceDatabaseReader)}.{nameof(GetLastActiveTagController)}"))
            using (var connection = OpenSourceConnection(cancellationToken))
            {
                const string sql = "SELECT [Value] FROM [Settings] WHERE [ItemKey] = 'LastActiveTagController'";
                cancellationToken.ThrowIfCancellationRequested();
                var document = connection.ExecuteScalar<string>(sql);
                if (document == null) return null;
                return JsonConvert.DeserializeObject<SourceLastActiveTagController>(document, JsonSettingsProvider.GetSettings());
            }
        }

        /// <summary>
        /// Reads the LastStopwatchTag Settings row the same way as the other single-value settings,
        /// with null when nothing is stored.
        /// </summary>
        public SourceLastStopwatchTag GetLastStopwatchTag(CancellationToken cancellationToken)
        {
            using (Operation.Time($"{nameof(SourceDatabaseReader)}.{nameof(GetLastStopwatchTag)}"))
            using (var connection = OpenSourceConnection(cancellationToken))
            {
                const string sql = "SELECT [Value] FROM [Settings] WHERE [ItemKey] = 'LastStopwatchTag'";
                cancellationToken.ThrowIfCancellationRequested();
                var document = connection.ExecuteScalar<string>(sql);
                if (document == null) return null;
                return JsonConvert.DeserializeObject<SourceLastStopwatchTag>(document, JsonSettingsProvider.GetSettings());
            }
        }

        /// <summary>
        /// Reads the LastTimerDurations Settings row and deserializes it with the shared JSON
        /// settings. It returns null when no value is returned.
        /// </summary>
        public SourceLastTimerDurations GetLastTimerDurations(CancellationToken cancellationToken)
        {
            using (Operation.Time($"{nameof(SourceDatabaseReader)}.{nameof(GetLastTimerDurations)}"))
            using (var connection = OpenSourceConnection(cancellationToken))
            {
                const string sql = "SELECT [Value] FROM [Settings] WHERE [ItemKey] = 'LastTimerDurations'";
                cancellationToken.ThrowIfCancellationRequested();
                var document = connection.ExecuteScalar<string>(sql);
                if (document == null) return null;
                return JsonConvert.DeserializeObject<SourceLastTimerDurations>(document, JsonSettingsProvider.GetSettings());
            }
        }
    }
}
