/*
 * Copies one source timeline's change history into the target database's change log, inside the
 * caller's transaction. Changes come from stored change logs, then folder changes, then activities
 * read in batches. All of them go through one handler into a shared queue, while the first and
 * last sequence and the largest entity id are tracked across them. Each batch's queue is written
 * on a background task that overlaps with reading the next batch, and a final flush writes what
 * remains. Afterwards the change log's sequence range is updated, and a follow-up statement runs
 * against its table when the last id is positive.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timing;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Schema;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;

internal partial class MigrationStartupService : IStartupService
{
    /// <summary>
    /// Returns null when the source has no items or no schema matches; otherwise returns the
    /// updated change log and the entity keys gathered by the handler.
    /// </summary>
    private async Task<Tuple<ChangeLog, EntityKeyItem[]>> MigrateChangeLog(Timeline dbTimeline, IDatabaseTransaction dbTran,
        CancellationToken cancellationToken, int sourceCount, int totalCount, SourceTimeline sourceTimeline,
        Dictionary<int, int> idMap)
    {
        using (Operation.Time("Moves timeline migrationTimelineName:{0}, ItemsCount:{1}"))
        {
            _log.DebugFormat("Applying changes to Moves timeline", dbTimeline.TimelineKey);
            // Returning here leaves the target change log untouched and skips reading its record
            // from the database.
            if (sourceCount == 0)
                return null;
            // A timeline of a kind with no change-log schema has no changes to copy.
            var schema = changeLogSchema = ChangeLogSchemas.All.FirstOrDefault(new ChangeLogMatchContext { timeline = sourceTimeline }.MatchesTimeline);
            if (schema == null)
                return null;

            // The reporter's weight is this timeline's share of all items, scaled by a constant;
            // for example, 500 of 2000 items gives a quarter of that constant.
            var progress = progressReport.GetReporter(sourceCount,
                ConstantTable.GetDouble(3) * sourceCount / totalCount);
            var changeLog = await targetCoreDatabase.GetChangeLogAsync(dbTran, dbTimeline.TimelineKey, cancellationToken)
                .ConfigureAwait(false);

            var activityIds = new Dictionary<int, int>();
            var groupIds = new Dictionary<int, int>();
            var tagIds = new Dictionary<int, int>();
            var names = new Dictionary<int, string>();
            // The handler on the reading loop and the background insert task both receive this
            // queue, and they can run at the same time.
            var pendingChanges = new ConcurrentQueue<Change>();
            var keys = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var lookup = new Dictionary<string, int>();
            // Each DbInsertAsync call receives lastId and then replaces it with the first item of
            // its result.
            var lastId = 0;
            var changeCount = 0;
            var entityKeys = new List<EntityKeyItem>();
            Action<Change> changeHandler =
                change => AddChange(change, pendingChanges, entityKeys, ref changeCount, progress);

            var sourceChanges = ReadChangeLogs(schema.Definition.Name, schema,
                activityIds, groupIds, names, keys, cancellationToken);

            // The first sequence is taken from the earliest list that has changes, and each later
            // non-empty list overwrites the last sequence.
            var firstSequence = sourceChanges.FirstOrDefault()?.RandomSequence;
            var lastSequence = sourceChanges.LastOrDefault()?.RandomSequence;
            var maxSequence = sourceChanges.Any() ? sourceChanges.Max(x => x.EntityId) : 0;
            EnumerableHelper.Each(sourceChanges, changeHandler);

            // Folder changes receive the last sequence and largest entity id reached by the stored
            // changes.
            var activityChanges = ReadFolderChanges(schema.Definition.Name, sourceTimeline.TimelineId, activityIds,
                lastSequence, maxSequence, cancellationToken);
            // An empty folder-change list leaves all three tracked values as they were.
            firstSequence = firstSequence ?? activityChanges.FirstOrDefault()?.RandomSequence;
            lastSequence = activityChanges.LastOrDefault()?.RandomSequence ?? lastSequence;
            maxSequence = activityChanges.Any() ? activityChanges.Max(x => x.EntityId) : maxSequence;
            EnumerableHelper.Each(activityChanges, changeHandler);

            var migrationBatchSize = ConstantTable.GetInt(17);
            var readScope = Operation.Time("Moves timelines loop {0}");
            Task saveTask = null;
            try
            {
                foreach (var batch in EnumerableHelper.Batch(
                    sourceDatabaseReader.GetActivities(sourceTimeline.TimelineId, cancellationToken), migrationBatchSize))
                {
                    // The read timing scope is closed once a batch arrives and reopened after the
                    // save starts, so it times only the wait for the next batch; the finally block
                    // closes whichever scope is still open.
                    readScope.Dispose();
                    readScope = null;

                    using (Operation.Time(ResourceStrings.GetString(27587)))
                    {
                        var batchChanges = ImportChanges(schema.Definition.Name, schema,
                            batch, activityIds, groupIds, tagIds, names, keys, lookup, idMap, lastSequence,
                            maxSequence, cancellationToken);
                        // First, Last and Max throw on an empty sequence, so every batch must
                        // yield at least one change.
                        firstSequence = firstSequence ?? batchChanges.First().RandomSequence;
                        lastSequence = batchChanges.Last().RandomSequence;
                        maxSequence = batchChanges.Max(x => x.EntityId);
                        EnumerableHelper.Each(batchChanges, changeHandler);
                    }

                    using (Operation.Time(ResourceStrings.GetString(27597)))
                    {
                        // Awaiting the previous save first keeps at most one insert running on the
                        // transaction and makes sure lastId is updated before the next save reads
                        // it.
                        if (saveTask != null)
                            await saveTask.ConfigureAwait(false);
                    }

                    saveTask = Task.Run(async () =>
                    {
                        // This call passes false, while the final flush passes true.
                        var saved = await DbInsertAsync(pendingChanges, dbTran, changeLog.ChangeLog.Key, lastId,
                            false, migrationBatchSize, cancellationToken).ConfigureAwait(false);
                        lastId = saved.Item1;
                    }, cancellationToken);
                    readScope = Operation.Time("Moves timelines loop {0}");
                }
            }
            finally
            {
                readScope?.Dispose();
            }

            // The last batch's save must finish before the flush, or both would drain the queue at
            // once and the flush would start from an old lastId.
            using (Operation.Time(ResourceStrings.GetString(27597)))
            {
                if (saveTask != null)
                    await saveTask.ConfigureAwait(false);
            }

            using (Operation.Time(ResourceStrings.GetString(27398)))
            {
                var saved = await DbInsertAsync(pendingChanges, dbTran, changeLog.ChangeLog.Key, lastId,
                    true, migrationBatchSize, cancellationToken).ConfigureAwait(false);
                lastId = saved.Item1;
            }

            // Reports the full source count, whatever count the handler reached.
            progress(sourceCount);

            // firstSequence stays null only when every source yielded no changes; in that case the
            // stored sequences are kept.
            if (firstSequence != null)
            {
                var updatedChangeLog = new SqlChangeLog(
                    changeLog.ChangeLog.WithSequences(firstSequence, lastSequence, null).WithMaxSequence(maxSequence),
                    changeLog.Id);
                changeLog = await targetCoreDatabase.UpdateChangeLogAsync(dbTran, updatedChangeLog, cancellationToken)
                    .ConfigureAwait(false);
            }

            // The statement runs only when an insert has returned a positive last id.
            if (lastId > 0)
            {
                await targetCoreDatabase.ExecuteAsync(dbTran,
                    ResourceStrings.GetString(27612) + changeLog.ChangeLog.TableName + ResourceStrings.GetString(27570),
                    lastId, cancellationToken).ConfigureAwait(false);
            }

            return Tuple.Create(changeLog.ChangeLog, entityKeys.ToArray());
        }
    }
}
