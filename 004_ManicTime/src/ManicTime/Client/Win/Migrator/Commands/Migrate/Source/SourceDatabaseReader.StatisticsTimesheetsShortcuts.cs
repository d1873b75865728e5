/*
 * Streams statistics groups, timesheets and tag shortcuts out of the source database. Each method
 * opens its own connection inside a named command scope, runs one fixed query and yields one
 * object per row. Statistics rows are mapped column by column, while timesheet and shortcut rows
 * carry JSON in their first column.
 */
using System.Collections.Generic;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets;
using Newtonsoft.Json;
using Shared.Storage.Sqlite.Extensions;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        public IEnumerable<SourceDbStatisticsGroup> ReadStatistics(CancellationToken token)
        {
            // As an iterator, this check and all below run on the first MoveNext, not at the call;
            // scope and connection stay open until enumeration ends or the enumerator is disposed.
            token.ThrowIfCancellationRequested();
            string query = SourceStatisticsQueries.GetGroupStatistics;
            using (CommandFactory.BeginScope(nameof(ReadStatistics), null))
            using (var db = OpenConnection(token))
            foreach (var columns in db.GetResultsList(query))
            {
                // Columns are read by position and not in order: note is index 6, status and log
                // time 4 and 5, so the query's column order must match these indexes.
                yield return new SourceDbStatisticsGroup()
                {
                    TimelineGroup = columns[0].AsInt(),
                    StartTime = columns[1].AsUtcTime(),
                    Duration = columns[2].AsInt(),
                    Tag = columns[3].AsString(), 
                    Note = columns[6].AsString(),
                    ClockTowerStatus = columns[4].AsInt(),
                    LogTime = columns[5].AsInt(), 
                    ClassificationLevelId = columns[7].AsInt()
                };
            }
        }

        public IEnumerable<SourceTimeSheet> ReadTimeSheets(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            const string query = SourceTimesheetQueries.Get;

            using (CommandFactory.BeginScope(nameof(ReadTimeSheets), null))
            using (var db = OpenConnection(token))
            foreach (object[] columns in db.GetResultsList(query))
            {
                // Only the first column is used, deserialized with the shared settings; malformed
                // JSON fails here, mid-enumeration, not at the call.
                yield return JsonConvert.DeserializeObject<SourceTimeSheet>(columns[0].AsString(), JsonSettingsProvider.GetSettings());
            }
        }

        public IEnumerable<SourceTagShortcut> ReadTagShortcuts(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            const string query = SourceShortcutQueries.Get;

            using (CommandFactory.BeginScope(nameof(ReadTagShortcuts), null))
            using (var db = OpenConnection(token))
            foreach (var columns in db.GetResultsList(query))
            {
                // Same pattern as timesheets: one JSON document per row.
                yield return JsonConvert.DeserializeObject<SourceTagShortcut>(columns[0].AsString(), JsonSettingsProvider.GetSettings());
            }
        }
        
    }
}
