/*
 * Writes migrated data into the target core database. It reads and updates change-log documents,
 * creates environment and view-timeline documents, inserts content and change rows into
 * per-change-log tables, and upserts named sequence values. Every method runs inside the caller's
 * IDatabaseTransaction, so the caller decides when the writes commit or roll back. Document
 * operations go through the SqlDocumentDatabase field. Raw row inserts resolve their table or
 * table name from the ISqlTimelineDatabaseProvider, keyed by the change-log key.
 */
using System;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Databases.Sql.Timelines.Dto;
using Shared.Storage.DocumentDb;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core
{
    public partial class TargetCoreDatabase
    {
        /// <summary>
        /// Document store used for change-log, environment and view-timeline documents.
        /// </summary>
        private readonly SqlDocumentDatabase db;
        /// <summary>
        /// Maps a change-log key to its data table and its changes-table name for the row-level
        /// inserts below.
        /// </summary>
        private readonly ISqlTimelineDatabaseProvider sqlTimelineDatabaseProvider;

        public async Task<SqlChangeLog> GetChangeLogAsync(IDatabaseTransaction transaction, string changeLogKey, CancellationToken cancellationToken)
        {
            using (var profiler = TimeTrackingProfiler.Create("Migrator.TargetCoreDatabase.GetChangeLog"))
            {
                // SingleOrDefault throws if more than one document matches the key. With no match,
                // the default value is passed on to ToSqlChangeLog.
                return (await db
                    .GetAsync<ChangeLogDto>(transaction, DocumentQuery.All.With(changeLogKey), cancellationToken)
                    .ConfigureAwait(false)).SingleOrDefault().ToSqlChangeLog();
            }
        }

        public async Task<SqlChangeLog> UpdateChangeLogAsync(IDatabaseTransaction transaction, SqlChangeLog changeLog, CancellationToken cancellationToken)
        {
            using (var profiler = TimeTrackingProfiler.Create("Migrator.TargetCoreDatabase.UpdateChangeLog"))
            {
                // The DTO returned by the update is converted back, so the caller gets the stored
                // state rather than the object it passed in.
                return (await db
                    .UpdateAsync<ChangeLogDto>(transaction, changeLog.ToDto(), cancellationToken)
                    .ConfigureAwait(false)).ToSqlChangeLog();
            }
        }

        public Task CreateEnvironmentDocumentAsync(IDatabaseTransaction transaction, string environmentId, CancellationToken cancellationToken)
        {
            using (var profiler = TimeTrackingProfiler.Create("Migrator.TargetCoreDatabase.CreateEnvironmentDocument"))
            {
                return db.CreateAsync(
                    transaction,
                    new EnvironmentDocument { Id = environmentId },
                    cancellationToken);
            }
        }

        public Task<ViewTimeline> CreateViewTimelineAsync(IDatabaseTransaction transaction, SourceTimeline sourceTimeline, string timelineKey, MigrationInfo migrationInfo, CancellationToken cancellationToken)
        {
            // If the source timeline cannot be mapped, no document is created and a completed task
            // with null is returned, so callers must check the result for null.
            if (!MapSourceToTargetTimeline(sourceTimeline, timelineKey, migrationInfo, out var sourceKey, out var dataTableKey, out var targetKey, out var json))
                return Task.FromResult<ViewTimeline>(null);

            using (var profiler = TimeTrackingProfiler.Create("Migrator.TargetCoreDatabase.CreateViewTimeline"))
            {
                var viewTimeline = new ViewTimeline();
                viewTimeline.TimelineType = sourceTimeline.TypeName;
                viewTimeline.SourceKey = sourceKey;
                viewTimeline.TargetKey = targetKey;
                viewTimeline.Name = sourceTimeline.DisplayName;
                // An empty plugin key is stored as null, so an empty key and a missing key are
                // saved the same way.
                viewTimeline.ClientPlugin = string.IsNullOrEmpty(sourceTimeline.PluginKey) ? null : sourceTimeline.PluginKey;
                viewTimeline.EntityData = sourceTimeline.TextData;
                viewTimeline.AccessLog = sourceTimeline.Timeline.AccessLog;
                viewTimeline.DataTableKey = dataTableKey;
                viewTimeline.SyncChangesEnabled = sourceTimeline.SyncChangesEnabled;
                viewTimeline.CustomData = json;
                // The remaining fields come from the out values produced by
                // MapSourceToTargetTimeline above.
                return db.CreateAsync(transaction, viewTimeline, cancellationToken);
            }
        }

        public Task CreateContentRowAsync(IDatabaseTransaction transaction, string changeLogKey, int contentId, byte[] content, CancellationToken cancellationToken)
        {
            using (var profiler = TimeTrackingProfiler.Create("Migrator.TargetCoreDatabase.CreateContentRow"))
            {
                // The content is stored as one row of (contentId, content) in the data table that
                // belongs to this change log.
                var changeLogDataTable = sqlTimelineDatabaseProvider.GetChangeLogDataTable(changeLogKey);
                return transaction.InsertAsync(
                    changeLogDataTable,
                    new[]
                    {
                        new DbRow(
                            contentId,
                            content)
                    },
                    cancellationToken);
            }
        }

        public Task CreateChangeRowAsync(IDatabaseTransaction transaction, string changeLogkey, int lastSequence, int contentId, CancellationToken cancellationToken)
        {
            using (var profiler = TimeTrackingProfiler.Create("Migrator.TargetCoreDatabase.CreateChangeRow"))
            {
                // Only the table name is interpolated, because SQL identifiers cannot be bound as
                // parameters. The sequence and content id are passed as parameters.
                var sql = $"INSERT INTO {sqlTimelineDatabaseProvider.GetChangeLogChangesTableName(changeLogkey)}(Sequence, ContentId) VALUES (@Sequence, @ContentId)";
                return transaction.ExecuteCommandAsync(
                    sql,
                    new[]
                    {
                        DbQueryParameter.Create("Sequence", lastSequence),
                        DbQueryParameter.Create("ContentId", contentId)
                    },
                    cancellationToken);
            }
        }

        public async Task SetSequenceAsync(IDatabaseTransaction transaction, string name, int value, CancellationToken cancellationToken)
        {
            // This is an upsert: it tries an update first and inserts only when no row was
            // changed. For example, if name "A" has no row yet, the update affects 0 rows and the
            // insert creates it with the value. If the row exists, the update affects 1 row and
            // the method returns.
            var affectedRows = await transaction
                .ExecuteCommandAsync(
                    SequenceScripts.UpdateSequence,
                    new[]
                    {
                        DbQueryParameter.Create("@name", name),
                        DbQueryParameter.Create("@value", value)
                    },
                    cancellationToken)
                .ConfigureAwait(false);
            if (affectedRows != 0)
                return;

            // This insert runs only when the update matched no row, so a name that already exists
            // is never inserted twice.
            await transaction
                .ExecuteCommandAsync(
                    SequenceScripts.InsertSequence,
                    new[]
                    {
                        DbQueryParameter.Create("@name", name),
                        DbQueryParameter.Create("@value", value)
                    },
                    cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
