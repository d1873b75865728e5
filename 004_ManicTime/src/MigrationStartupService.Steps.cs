using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.PinnedTags;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagShortcuts;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timelines.ChangeLogs.Schema;

/// <summary>
/// The steps of the migration that the other parts of this class call: the timelines with their
/// change logs, the statistics bound to timelines, the last step, and the builders and loaders
/// they use.
/// </summary>
internal partial class MigrationStartupService : IStartupService
{
    private readonly ConsoleLog logger = new ConsoleLog();
    private readonly ConsoleLog _log = new ConsoleLog();

    /// <summary>
    /// The schema of the change log MigrateChangeLog is filling; AddChange builds the entity keys
    /// with it.
    /// </summary>
    private ChangeLogSchema changeLogSchema;

    /// <summary>
    /// Creates a target timeline and view timeline for each source timeline, in display order,
    /// and copies its activities into the timeline's change log, all in one target transaction.
    /// </summary>
    private async Task LoadTimelinesAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        var sourceTimelines = OrderTimelines(sourceDatabaseReader.GetTimelines(cancellationToken)).ToArray();
        var counts = sourceTimelines.ToDictionary(x => x.TimelineId, x => sourceDatabaseReader.CountActivities(x.TimelineId, cancellationToken));
        var totalCount = counts.Values.Sum();
        var idMap = new Dictionary<int, int>();

        using (var transaction = await sqlDatabase.BeginTransactionAsync(cancellationToken).ConfigureAwait(false))
        {
            foreach (var sourceTimeline in sourceTimelines)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var timeline = await timelineService.CreateTimelineAsync(transaction, sourceTimeline.TypeName, cancellationToken).ConfigureAwait(false);
                var viewTimeline = await targetCoreDatabase.CreateViewTimelineAsync(transaction, sourceTimeline, timeline.TimelineKey, migrationInfo, cancellationToken).ConfigureAwait(false);
                if (viewTimeline == null)
                    continue;
                migrationInfo.SourceTimelineIdToTargetTimelineMap[sourceTimeline.TimelineId] = viewTimeline;

                var migrated = await MigrateChangeLog(timeline, transaction, cancellationToken, counts[sourceTimeline.TimelineId], totalCount, sourceTimeline, idMap).ConfigureAwait(false);
                if (migrated != null)
                    await changeLogEntityKeyIndex.SaveAsync(transaction, migrated.Item1, migrated.Item2, cancellationToken).ConfigureAwait(false);
            }

            transaction.Commit();
        }
    }

    /// <summary>
    /// Copies the statistics groups that belong to a timeline, once the timelines exist; the
    /// groups without a timeline were copied by ImportStatisticsGroups.
    /// </summary>
    private async Task ImportStatisticsForMigrationAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        var statisticsGroups = StatisticsLoader.Load(sourceDatabaseReader,
            x => x.TimelineId.HasValue && migrationInfo.SourceTimelineIdToTargetTimelineMap.ContainsKey(x.TimelineId.Value),
            x => x.HasValue && migrationInfo.SourceTimelineIdToTargetTimelineMap.TryGetValue(x.Value, out var viewTimeline) ? viewTimeline.SchemaName : null,
            cancellationToken);
        foreach (var statisticsGroup in statisticsGroups)
        {
            await statisticsDatabase.SaveAsync(statisticsGroup, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The steps that need the timelines in place: the recent searches refer to them. Then the
    /// progress is reported complete.
    /// </summary>
    private async Task FinalizeMigrationAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        await MigrateRecentSearchesAsync(migrationInfo, cancellationToken).ConfigureAwait(false);
        progressReport.ReportCompleted();
    }

    /// <summary>
    /// Queues one change for saving, records its entity key and reports the count as progress.
    /// </summary>
    private void AddChange(Change change, ConcurrentQueue<Change> queue, List<EntityKeyItem> entityKeys, ref int count, Action<long> progress)
    {
        queue.Enqueue(change);
        var entityKey = CreateEntityKey(change, changeLogSchema);
        if (entityKey != null)
            entityKeys.Add(entityKey);
        count++;
        progress(count);
    }

    /// <summary>
    /// Imports one group after its folder. A group that is not pending succeeds only if it is
    /// already mapped; a group with the same key as one imported before maps to that one.
    /// </summary>
    private bool TryImportSingleGroup(string databaseName, ChangeLogSchema schemaType, int groupId, Dictionary<int, int> folderIds, Dictionary<int, int> groupIds, Dictionary<int, string> uuids, Dictionary<int, SourceGroup> groups, Dictionary<int, SourceFolder> folders, List<Change> changes, Dictionary<string, int> groupsByHashCode, ref RandomSequence randomSequence, ref int maxId)
    {
        SourceGroup sourceGroup;
        if (!groups.TryGetValue(groupId, out sourceGroup))
            return groupIds.ContainsKey(groupId);

        if (sourceGroup.FolderId.HasValue && !TryImportFolder(databaseName, sourceGroup.FolderId.Value, folderIds, folders, changes, ref randomSequence, ref maxId))
            return false;

        var values = CreateGroupValues(sourceGroup, folderIds);
        var hashCode = ToDisplayString(values.GetValue<object>(schemaType.Entities[EntityTypes.Group].KeyPropertyName));
        if (groupsByHashCode.ContainsKey(hashCode))
        {
            groups.Remove(sourceGroup.GroupId);
            groupIds.Add(sourceGroup.GroupId, groupsByHashCode[hashCode]);
            return true;
        }

        randomSequence = randomSequence.Next();
        maxId++;
        var change = new Change(randomSequence, EntityTypes.Group, maxId, values);
        changes.Add(change);
        groupsByHashCode.Add(hashCode, change.EntityId);
        groups.Remove(sourceGroup.GroupId);
        groupIds.Add(sourceGroup.GroupId, change.EntityId);
        uuids.Add(change.EntityId, Guid.NewGuid().ToString());
        return true;
    }

    /// <summary>
    /// The values of an activity with its group and group list given by their new ids; null when
    /// either is not mapped, so the activity is skipped.
    /// </summary>
    private static EntityValues CreateActivityValues(string databaseName, SourceActivity activity, Dictionary<int, string> uuids, Dictionary<int, int> groupIds, Dictionary<int, int> groupListIds, Dictionary<int, int> activityIds)
    {
        int groupId = 0, groupListId = 0;
        if (activity.GroupId.HasValue && !groupIds.TryGetValue(activity.GroupId.Value, out groupId))
            return null;
        if (activity.GroupListId.HasValue && !groupListIds.TryGetValue(activity.GroupListId.Value, out groupListId))
            return null;

        return new EntityValues()
            .With("Name", activity.DisplayName)
            .With("StartTime", activity.StartTime)
            .With("EndTime", activity.EndTime)
            .With("GroupId", activity.GroupId.HasValue ? (int?)groupId : null)
            .With("GroupListId", activity.GroupListId.HasValue ? (int?)groupListId : null)
            .With("TextData", activity.TextData);
    }

    /// <summary>
    /// The values of a group list; its member groups are given by their new ids.
    /// </summary>
    private static EntityValues CreateGroupListValues(SourceGroupList sourceGroupList, Dictionary<int, int> groupIds)
    {
        return new EntityValues()
            .With("GroupIds", sourceGroupList.GroupIds.Select(x => groupIds[x]).ToArray())
            .With("Color", sourceGroupList.Color)
            .With("DeleteWhenNotUsed", sourceGroupList.DeleteWhenNotUsed);
    }

    private static EntityValues CreateGroupValues(SourceGroup sourceGroup, Dictionary<int, int> folderIds)
    {
        return new EntityValues()
            .With("Name", sourceGroup.DisplayName)
            .With("Color", sourceGroup.Color)
            .With("Icon16", sourceGroup.Icon16)
            .With("Icon32", sourceGroup.Icon32)
            .With("FolderId", sourceGroup.FolderId.HasValue ? (int?)folderIds[sourceGroup.FolderId.Value] : null)
            .With("TextData", sourceGroup.TextData)
            .With("Key", sourceGroup.Key)
            .With("DeleteWhenNotUsed", sourceGroup.DeleteWhenNotUsed)
            .With("SkipColor", sourceGroup.SkipColor);
    }

    private static EntityValues CreateFolderValues(string databaseName, SourceFolder sourceFolder)
    {
        return new EntityValues()
            .With("Name", sourceFolder.DisplayName)
            .With("Color", sourceFolder.Color)
            .With("Key", sourceFolder.Key);
    }

    internal sealed partial class DelegateCache
    {
        internal int GetTimelineOrder(SourceTimeline timeline)
        {
            return timeline.DisplayOrder;
        }

        internal int GetTimelineOrderB(SourceTimeline timeline)
        {
            return timeline.TimelineId;
        }
    }

    internal sealed partial class ComputerUsageContext
    {
        public Dictionary<int, SourceGroup> GroupsById;
    }

    /// <summary>
    /// Writes informational lines to the console and debug lines to the trace.
    /// </summary>
    private sealed class ConsoleLog
    {
        public void LogInformation(string message)
        {
            MigratorConsoleWriter.Write(new ConsoleEntry.Info(message));
        }

        public void DebugFormat(string format, params object[] args)
        {
            Trace.WriteLine(string.Format(format, args));
        }
    }

    /// <summary>
    /// The last step of Migrate. Nothing is left to clean up: every step disposes what it opens.
    /// </summary>
    private static class MigrationCleanupRunner
    {
        public static Task Run(MigrationStartupService service, CancellationToken cancellationToken)
        {
            return Task.FromResult(true);
        }
    }

    /// <summary>
    /// The statistics groups with their statistics. Without a filter, the groups that belong to
    /// no timeline, with the schema names of the source timelines.
    /// </summary>
    private static class StatisticsLoader
    {
        public static StatisticsGroupDto[] Load(SourceDatabaseReader reader, CancellationToken cancellationToken)
        {
            var schemaNames = reader.GetTimelines(cancellationToken).ToDictionary(x => x.TimelineId, x => x.TypeName);
            return Load(reader, x => !x.TimelineId.HasValue, x => x.HasValue ? schemaNames.GetValueOrDefault(x.Value) : null, cancellationToken);
        }

        public static StatisticsGroupDto[] Load(SourceDatabaseReader reader, Func<SourceDbStatisticsGroup, bool> filter, Func<int?, string> schemaName, CancellationToken cancellationToken)
        {
            var statistics = reader.GetStatistics(cancellationToken).ToArray();
            var groupStatistics = reader.GetGroupStatistics(cancellationToken).ToDictionary(x => x.GroupStatisticsId);
            var topStatistics = reader.GetTopStatistics(cancellationToken).ToDictionary(x => x.TopStatisticsId);
            var statisticsGroupKeys = reader.GetGroupStatisticsGroup(cancellationToken).ToArray();
            var groupKeys = reader.GetGroups(statisticsGroupKeys.Where(x => x.GroupId.HasValue).Select(x => x.GroupId.Value).Distinct().ToArray(), cancellationToken).ToDictionary(x => x.GroupId, x => x.Key);
            var folderKeys = reader.GetFolders(statisticsGroupKeys.Where(x => x.FolderId.HasValue).Select(x => x.FolderId.Value)
                .Concat(topStatistics.Values.Where(x => x.FolderId.HasValue).Select(x => x.FolderId.Value)).Distinct().ToArray(), cancellationToken).ToDictionary(x => x.FolderId, x => x.Key);

            StatisticsDto Map(SourceDbStatistics item)
            {
                if (topStatistics.TryGetValue(item.StatisticsId, out var top))
                    return StatisticsDto.CreateTopStatisticsDto(item.Name, item.Color, schemaName(item.TimelineId), item.StatisticsType,
                        top.TopCount, int.TryParse(top.TopType, out var topType) ? topType : 0, top.FolderId.HasValue ? folderKeys.GetValueOrDefault(top.FolderId.Value) : null);

                groupStatistics.TryGetValue(item.StatisticsId, out var group);
                var keys = statisticsGroupKeys.Where(x => x.GroupStatisticsId == item.StatisticsId).ToArray();
                return StatisticsDto.CreateGroupStatisticsDto(group?.GroupKey, item.Name, item.Color, schemaName(item.TimelineId), item.StatisticsType,
                    keys.Where(x => x.GroupId.HasValue).Select(x => new StatisticsGroupKeyDto(groupKeys.GetValueOrDefault(x.GroupId.Value), 0)).ToArray(),
                    keys.Where(x => x.FolderId.HasValue).Select(x => folderKeys.GetValueOrDefault(x.FolderId.Value)).ToArray(),
                    group?.Operator, item.IsVisible);
            }

            return reader.GetStatisticsGroups(cancellationToken).Where(filter)
                .Select(x => new StatisticsGroupDto(x.Name, x.StatisticsGroupType, x.DisplayOrder, x.GraphType, x.GroupBy,
                    statistics.Where(s => s.StatisticsGroupId == x.StatisticsGroupId).Select(Map).ToArray()))
                .ToArray();
        }
    }

    /// <summary>
    /// The tag shortcuts; an empty array when there are none.
    /// </summary>
    private static class TagShortcutLoader
    {
        public static TagShortcut[] Load(SourceDatabaseReader reader, CancellationToken cancellationToken)
        {
            return reader.GetTagShortcuts(cancellationToken).Select(x => new TagShortcut { Tags = x.TagGroups, Notes = x.Notes, Key = x.Key }).ToArray();
        }
    }

    /// <summary>
    /// The pinned tags; null when they were never saved.
    /// </summary>
    private static class PinnedTagLoader
    {
        public static PinnedTag[] Load(SourceDatabaseReader reader, CancellationToken cancellationToken)
        {
            return reader.GetPinnedTags(cancellationToken)?.Select(x => new PinnedTag { Tags = x.Tags, Notes = x.Notes }).ToArray();
        }
    }

    /// <summary>
    /// The timesheets, each saved as the document it is.
    /// </summary>
    private static class TimesheetLoader
    {
        public static IEnumerable<SourceTimeSheet> Load(SourceDatabaseReader reader, MigrationInfo migrationInfo, CancellationToken cancellationToken)
        {
            return reader.GetTimesheets(cancellationToken);
        }
    }

    /// <summary>
    /// The saved active tag, stopwatch, timer durations and pomodoro; null when one was never
    /// saved.
    /// </summary>
    private static class ActiveTagLoader
    {
        public static LastActiveTagController Load(SourceDatabaseReader reader, CancellationToken cancellationToken)
        {
            var source = reader.GetLastActiveTagController(cancellationToken);
            return source == null ? null : new LastActiveTagController(source.ActiveController);
        }
    }

    private static class ActiveTagStopwatchLoader
    {
        public static LastStopwatchTag Load(SourceDatabaseReader reader, CancellationToken cancellationToken)
        {
            var source = reader.GetLastStopwatchTag(cancellationToken);
            return source == null ? null : new LastStopwatchTag(source.Tags, source.Notes);
        }
    }

    private static class ActiveTagTimerLoader
    {
        public static LastTimerDurations Load(SourceDatabaseReader reader, CancellationToken cancellationToken)
        {
            var source = reader.GetLastTimerDurations(cancellationToken);
            return source == null ? null : new LastTimerDurations(source.DurationList.Select(x => new LastDurationKeyValuePair(x.Key, x.Value)).ToList());
        }
    }

    private static class ActiveTagPomodoroLoader
    {
        public static LastPomodoroTag Load(SourceDatabaseReader reader, CancellationToken cancellationToken)
        {
            var source = reader.GetLastPomodoroTag(cancellationToken);
            return source == null ? null : new LastPomodoroTag(
                new TagNoteCombination(source.WorkTag.Tags, source.WorkTag.Notes),
                new TagNoteCombination(source.BreakTag.Tags, source.BreakTag.Notes));
        }
    }
}
