using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;

internal partial class MigrationStartupService : IStartupService
{
    private async Task<Tuple<ChangeLog, EntityKeyItem[]>> MigrateChangeLog(Timeline dbTimeline, IDatabaseTransaction dbTran,
        CancellationToken cancellationToken, int sourceCount, int totalCount, SourceTimeline sourceTimeline,
        Dictionary<int, int> idMap)
    {
        using (Metricis.BeginScope("Moves timeline migrationTimelineName:{0}, ItemsCount:{1}", null))
        {
            _log.DebugFormat("Applying changes to Moves timeline", dbTimeline.TimelineKey);
            // With nothing to migrate, this returns null before a change log is loaded, so callers
            // must handle a null result.
            if (sourceCount == 0)
                return null;

            // This timeline's share of the progress is proportional to its item count. For
            // example, 250 of 1000 items gets a quarter of the configured weight.
            var progress = progressReport.CreateChild(sourceCount,
                DataTables.GetDouble(3) * sourceCount / totalCount);
            var changeLog = await targetCoreDatabase.GetChangeLogAsync(dbTran, dbTimeline.Id, cancellationToken)
                .ConfigureAwait(false);

            var activityIds = new Dictionary<int, int>();
            var groupIds = new Dictionary<int, int>();
            var tagIds = new Dictionary<int, int>();
            var names = new Dictionary<int, string>();
            var pendingChanges = new List<Change>();
            var keys = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var lookup = new Dictionary<string, int>();
            var lastId = 0;
            var changeCount = 0;
            var entityKeys = new List<EntityKeyItem>();
            // All three sources share one handler, so pending changes, entity keys and the change
            // count build up in the order the changes are read.
            Action<Change> changeHandler =
                change => AddChange(change, pendingChanges, entityKeys, ref changeCount, progress);

            var sourceChanges = ReadDefinitionChanges(sourceTimeline.TimelineInfo, dbTimeline.TimelineKey,
                activityIds, groupIds, names, keys, cancellationToken);

            var firstSequence = sourceChanges.FirstOrDefault()?.Sequence;
            var lastSequence = sourceChanges.LastOrDefault()?.Sequence;
            var maxSequence = sourceChanges.Any() ? sourceChanges.Max(x => x.ChangeLogId) : 0;
            EnumerableHelper.Each(sourceChanges, changeHandler);

            // Passing lastSequence and maxSequence lets activity changes continue on from the
            // definition changes.
            var activityChanges = ReadActivityChanges(sourceTimeline.TimelineInfo, sourceTimeline.Id, activityIds,
                lastSequence, maxSequence, cancellationToken);
            firstSequence = firstSequence ?? activityChanges.FirstOrDefault()?.Sequence;
            lastSequence = activityChanges.LastOrDefault()?.Sequence ?? lastSequence;
            maxSequence = activityChanges.Any() ? activityChanges.Max(x => x.ChangeLogId) : maxSequence;
            EnumerableHelper.Each(activityChanges, changeHandler);

            var migrationBatchSize = DataTables.GetInt(17);
            var readScope = Metricis.BeginScope("Moves timelines loop {0}", null);
            Task saveTask = null;
            try
            {
                foreach (var batch in EnumerableHelper.Batch(
                    sourceDatabaseReader.ReadActivities(sourceTimeline.Id, cancellationToken), migrationBatchSize))
                {
                    // The read scope only times the wait for the next source batch. It is closed
                    // once a batch arrives and reopened after the save is queued, and the finally
                    // block closes the one left open.
                    readScope.Dispose();
                    readScope = null;

                    using (Metricis.BeginScope(ResourceStrings.Get(27587), null))
                    {
                        var batchChanges = CreateActivityChanges(sourceTimeline.TimelineInfo, dbTimeline.TimelineKey,
                            batch, activityIds, groupIds, tagIds, names, keys, lookup, idMap, lastSequence,
                            maxSequence, cancellationToken);
                        // firstSequence is set only by the first source that yields changes.
                        // lastSequence and maxSequence follow the latest batch.
                        firstSequence = firstSequence ?? batchChanges.First().Sequence;
                        lastSequence = batchChanges.Last().Sequence;
                        maxSequence = batchChanges.Max(x => x.ChangeLogId);
                        EnumerableHelper.Each(batchChanges, changeHandler);
                    }

                    using (Metricis.BeginScope(ResourceStrings.Get(27597), null))
                    {
                        // Waiting for the previous save here keeps at most one save running, so
                        // saving one batch overlaps with reading and converting the next.
                        if (saveTask != null)
                            await saveTask.ConfigureAwait(false);
                    }

                    saveTask = Task.Run(async () =>
                    {
                        var saved = await SaveChangesAsync(dbTran, pendingChanges, lastId, changeLog.Id,
                            changeLog.ChangeLog.TableName, false, cancellationToken).ConfigureAwait(false);
                        // Each save returns the last id it wrote, and the next save starts from
                        // that id.
                        lastId = saved.Item1;
                    }, cancellationToken);
                    readScope = Metricis.BeginScope("Moves timelines loop {0}", null);
                }
            }
            finally
            {
                readScope?.Dispose();
            }

            // The last background save has to finish before the final save, because both use
            // pendingChanges and the final save starts from the lastId it sets.
            using (Metricis.BeginScope(ResourceStrings.Get(27597), null))
            {
                if (saveTask != null)
                    await saveTask.ConfigureAwait(false);
            }

            using (Metricis.BeginScope(ResourceStrings.Get(27398), null))
            {
                // Passing true marks this as the final save and takes whatever changes are still
                // pending after the loop.
                var saved = await SaveChangesAsync(dbTran, pendingChanges, lastId, changeLog.Id,
                    changeLog.ChangeLog.TableName, true, cancellationToken).ConfigureAwait(false);
                lastId = saved.Item1;
            }

            // Progress is reported as complete no matter how many changes the handler counted.
            progress.Report(sourceCount);

            // The change log's sequence range is updated only when at least one change was
            // produced.
            if (firstSequence != null)
            {
                var updatedChangeLog = new SqlChangeLog(
                    changeLog.ChangeLog.WithSequences(firstSequence, lastSequence, null).WithMaxSequence(maxSequence),
                    changeLog.Id);
                changeLog = await targetCoreDatabase.SaveChangeLogAsync(dbTran, updatedChangeLog, cancellationToken)
                    .ConfigureAwait(false);
            }

            // The statement runs only when something was actually saved, with the last saved id as
            // its argument.
            if (lastId > 0)
            {
                await targetCoreDatabase.ExecuteAsync(dbTran,
                    ResourceStrings.Get(27612) + changeLog.ChangeLog.TableName + ResourceStrings.Get(27570),
                    lastId, cancellationToken).ConfigureAwait(false);
            }

            return Tuple.Create(changeLog.ChangeLog, entityKeys.ToArray());
        }
    }
}
