/*
 * Runs the migration startup sequence. StartAsync awaits initialization, migration, timeline
 * loading, statistics import and finalization in that order, and every step after initialization
 * shares one MigrationInfo. Initialization reads the saved source database settings, may copy the
 * view path into global app settings, and records the source database files inside a transaction.
 * The nested classes hold state for delegates: TimelineSortContext binds the service and a token
 * so timeline order can be read from the source database, ChangeLogMatchContext matches change-log
 * schemas to a timeline, and DelegateCache keeps static delegate fields backed by one shared
 * instance.
 */
using Finkit.ManicTime.Shared.StartupServices;
using Shared.Storage.Databases;
using Finkit.ManicTime.Shared.AppSettings;
using System;
using System.Collections.Generic;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using Finkit.ManicTime.Shared;
using Shared.Storage.Timelines;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Server;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Schema;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timing;

internal partial class MigrationStartupService : IStartupService
{
    /// <summary>
    /// The steps run one after another, and an exception in any step ends the method before
    /// MigrationResult.Completed is set. An early return inside InitializeAsync does not stop the
    /// later steps.
    /// </summary>
    public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        // Only this one object carries results between Migrate, LoadTimelinesAsync,
        // ImportStatisticsForMigrationAsync and FinalizeMigrationAsync.
        var migrationInfo = new MigrationInfo();
        await this.InitializeAsync(cancellationToken).ConfigureAwait(false);
        await this.Migrate(migrationInfo, cancellationToken).ConfigureAwait(false);
        await this.LoadTimelinesAsync(migrationInfo, cancellationToken).ConfigureAwait(false);
        await this.ImportStatisticsForMigrationAsync(migrationInfo, cancellationToken).ConfigureAwait(false);
        await this.FinalizeMigrationAsync(migrationInfo, cancellationToken).ConfigureAwait(false);

        MigrationResult.Completed = true;
        return StartupServiceStartResult.Success;
    }

    private async Task InitializeAsync(CancellationToken cancellationToken)
    {
        using (Operation.Time(ResourceStrings.GetString(26626)))
        {
            var sourceSettings = this.sourceDatabaseReader.GetDatabaseSettings(cancellationToken);
            // Null means no source selection was saved, so the view path and the source file list
            // are both left untouched.
            if (sourceSettings == null)
            {
                logger.LogInformation("Selected old database files was not saved. Nothing to do.");
                return;
            }

            if (!string.IsNullOrEmpty(sourceSettings.ViewPath))
            {
                var isServerView = sourceSettings.IsServerView;
                // The path is written when IsServerView is explicitly false, or when it is unknown
                // and the path equals the local database file path. For example, null with a
                // different path, or true with any path, skips the write.
                if (isServerView == false
                    || (!isServerView.HasValue && string.Equals(sourceSettings.ViewPath, LocalSharedSpace.LocalDatabaseFile.Path)))
                {
                    // The updater is disposed only after SaveAsync has finished, so the new value
                    // is saved before the update scope closes.
                    using (var settingsUpdater = await this.globalAppSettings.BeginUpdateAsync(cancellationToken).ConfigureAwait(false))
                    {
                        settingsUpdater.Set(ResourceStrings.GetString(26868), sourceSettings.ViewPath);
                        await settingsUpdater.SaveAsync(cancellationToken).ConfigureAwait(false);
                    }
                }
            }

            // If SetSourceDatabaseFilesAsync throws, Commit is never reached, so the file list is
            // not committed.
            using (var transaction = await this.sqlDatabase.BeginTransactionAsync(cancellationToken).ConfigureAwait(false))
            {
                await this.targetCoreDatabase.SetSourceDatabaseFilesAsync(transaction, sourceSettings.Files, cancellationToken).ConfigureAwait(false);
                transaction.Commit();
            }
        }
    }

    /// <summary>
    /// Sorts by TimelineOrderKeyA, then by TimelineOrderKeyB. Each delegate is created from
    /// DelegateCache.Instance on first use and reused afterwards. The LINQ sort is deferred until
    /// the result is enumerated.
    /// </summary>
    private static IEnumerable<SourceTimeline> OrderTimelines(IEnumerable<SourceTimeline> sourceTimelines)
    {
        return sourceTimelines
            .OrderBy(DelegateCache.TimelineOrderKeyA ?? (DelegateCache.TimelineOrderKeyA = DelegateCache.Instance.GetTimelineOrder))
            .ThenBy(DelegateCache.TimelineOrderKeyB ?? (DelegateCache.TimelineOrderKeyB = DelegateCache.Instance.GetTimelineOrderB));
    }

    /// <summary>
    /// This service holds nothing to release, so it returns an already completed task.
    /// </summary>
    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.FromResult(true);
    }

    /// <summary>
    /// Both fields must be set before GetTimelineOrder is used, because a null owner throws.
    /// </summary>
    internal sealed class TimelineSortContext
    {
        public MigrationStartupService owner;
        public CancellationToken cancellationToken;

        internal int GetTimelineOrder(SourceTimeline timeline)
        {
            // Each call reads the order from the source database with the stored token.
            return owner.sourceDatabaseReader.ReadTimelineOrder(timeline.TimelineId, cancellationToken);
        }
    }

    internal sealed class ChangeLogMatchContext
    {
        public SourceTimeline timeline;

        internal bool MatchesTimeline(ChangeLogSchema schema)
        {
            // string.Equals compares ordinally and is case-sensitive. Two null values count as a
            // match.
            return string.Equals(schema.Timeline.Key, timeline.TypeName);
        }
    }

    [Serializable]
    internal sealed partial class DelegateCache
    {
        /// <summary>
        /// All delegate fields start null, and callers fill them on first use with the ??
        /// assignment pattern seen in OrderTimelines.
        /// </summary>
        public static Func<SourceTimeline, SourceTimeline> IdentitySelector;
        public static Func<Tuple<SourceTimeline, Timeline, ViewTimeline>, ViewTimeline> ViewTimelineSelector;
        public static Func<Tuple<SourceTimeline, Timeline, ViewTimeline>, int> ViewTimelineOrderKey;
        public static Func<Change, int> ChangeOrderKeyA;
        public static Func<Change, int> ChangeOrderKeyB;
        public static Func<Change, int> ChangeOrderKeyC;
        public static Func<SettingsServerDto, bool> IsMissingServerSettings;
        public static Func<SourceFolder, int> FolderOrderKeyA;
        public static Func<SourceGroup, int> GroupOrderKeyA;
        public static Func<SourceGroup, bool> GroupFilterA;
        public static Func<SourceGroup, int> GroupOrderKeyB;
        public static Func<SourceFolder, int> FolderOrderKeyB;
        public static Func<SourceFolder, int> FolderOrderKeyC;
        public static Func<SourceFolder, int> FolderOrderKeyD;
        public static Func<Change[], int, Pair<int, Change[]>> ChangeArrayPairSelector;
        public static Func<Pair<int, Change[]>, Triple<int, Change[], byte[]>> ChangeGroupSelector;
        public static Func<Triple<int, Change[], byte[]>, int> ChangeGroupKey;
        public static Func<Change, bool> ChangeFilter;
        public static Func<SourceActivity, bool> ActivityFilterA;
        public static Func<SourceActivity, int> ActivityOrderKeyA;
        public static Func<SourceActivity, bool> ActivityFilterB;
        public static Func<SourceActivity, int> ActivityOrderKeyB;
        public static Func<SourceGroupList, IEnumerable<int>> GroupListIdSelector;
        public static Func<SourceGroup, bool> GroupFilterB;
        public static Func<SourceGroup, int> GroupOrderKeyC;
        public static Func<SourceTimeline, int> TimelineOrderKeyA;
        public static Func<SourceTimeline, int> TimelineOrderKeyB;

        /// <summary>
        /// This single instance supplies the instance methods that the static delegates point to.
        /// </summary>
        public static readonly DelegateCache Instance = new DelegateCache();

        internal SourceTimeline SelectTimeline(SourceTimeline timeline)
        {
            return timeline;
        }

        internal ViewTimeline SelectViewTimeline(Tuple<SourceTimeline, Timeline, ViewTimeline> item)
        {
            return item.Item3;
        }

        internal int GetViewTimelineOrder(Tuple<SourceTimeline, Timeline, ViewTimeline> item)
        {
            return item.Item3.DisplayOrder;
        }

        /// <summary>
        /// GetChangeOrder, GetChangeOrderB and GetChangeOrderC all return EntityId, so each one
        /// sorts changes the same way.
        /// </summary>
        internal int GetChangeOrder(Change change)
        {
            return change.EntityId;
        }

        internal int GetChangeOrderB(Change change)
        {
            return change.EntityId;
        }

        internal int GetChangeOrderC(Change change)
        {
            return change.EntityId;
        }

        internal bool IsMissingServer(SettingsServerDto settings)
        {
            // Only a null ServerUrl counts as missing, so an empty string is treated as present.
            return settings.ServerUrl == null;
        }

        internal int GetFolderOrder(SourceFolder folder)
        {
            return folder.FolderId;
        }

        internal int GetGroupOrder(SourceGroup group)
        {
            return group.GroupId;
        }

        internal bool IsGroupKnown(SourceGroup group)
        {
            // A group counts as known only when it has a FolderId.
            int? parentId = group.FolderId;
            return parentId.HasValue;
        }

        internal int GetGroupIdOrder(SourceGroup group)
        {
            int? parentId = group.FolderId;
            // Value throws InvalidOperationException when FolderId is null, so this key is only
            // valid for groups that pass IsGroupKnown.
            return parentId.Value;
        }

        internal int GetFolderOrderB(SourceFolder folder)
        {
            return folder.FolderId;
        }

        internal int GetFolderOrderC(SourceFolder folder)
        {
            return folder.FolderId;
        }
    }
}
