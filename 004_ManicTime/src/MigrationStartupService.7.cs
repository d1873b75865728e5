using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Commands.Migrate;

internal partial class MigrationStartupService : IStartupService
{
    private async Task MigrateRecentSearchesAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        using var operation = DbTransactions.Begin(ResourceStrings.Get(27177), null);

        {
            Logger.Info(MessageFactory.Create(ResourceStrings.Get(27198)));
            var recentSearchesDocument = sourceDatabaseReader.ReadRecentSearches(migrationInfo, cancellationToken);
            // A null result means there is nothing to migrate, so this step returns early without
            // writing anything. The transaction scope is still disposed.
            if (recentSearchesDocument == null)
                return;

            await recentSearchesDatabase.SaveAsync(recentSearchesDocument, cancellationToken).ConfigureAwait(false);
        }
    }

    private async Task MigrateQuickBooksSettingsAsync(CancellationToken cancellationToken)
    {
        using var operation = DbTransactions.Begin(ResourceStrings.Get(27161), null);

        {
            Logger.Info(MessageFactory.Create(ResourceStrings.Get(27378)));
            var quickBooksSettings = sourceDatabaseReader.ReadQuickBooksSettings(cancellationToken);
            if (quickBooksSettings == null)
                return;

            await quickBooksSettingsDatabase.SaveAsync(quickBooksSettings, cancellationToken).ConfigureAwait(false);
        }
    }

    private async Task MigrateDynamicSettingsAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        using var operation = DbTransactions.Begin(ResourceStrings.Get(27345), null);

        {
            Logger.Info(MessageFactory.Create(ResourceStrings.Get(27356)));
            // The settings are built in several steps on one shared instance, passed by ref, and
            // saved once at the end, so a later Add call can overwrite a value set by an earlier
            // one.
            var sourceDynamicSettings = new DynamicSettings();
            AddMigrationSettings(migrationInfo, ref sourceDynamicSettings, cancellationToken);
            AddSourceSettings(ref sourceDynamicSettings, cancellationToken);
            AddTagSettings(ref sourceDynamicSettings, cancellationToken);
            AddTimelineSettings(ref sourceDynamicSettings, cancellationToken);

            await settingsDatabase.SaveAsync(sourceDynamicSettings, cancellationToken).ConfigureAwait(false);
        }
    }

    private async Task MigrateTagsAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        using var operation = DbTransactions.Begin(ResourceStrings.Get(27318), null);

        {
            Logger.Info(MessageFactory.Create(ResourceStrings.Get(27271)));
            // All tag source instances are saved before any combination list is read, because
            // ReadTagCombinationLists needs the finished map from old tag ids to the ids given by
            // the new storage.
            var tagSourceInstances = sourceDatabaseReader.ReadTagSourceInstances(migrationInfo, cancellationToken);
            var tagIdMap = new Dictionary<int, int>();
            foreach (var tagSourceInstance in tagSourceInstances)
            {
                var sourceTagId = tagSourceInstance.Item1;
                // The new id is known only after saving, so each instance is saved one at a time
                // to record its mapping. For example, source tag 12 saved as document 3 adds 12 →
                // 3.
                var savedDocument = await tagSourceInstanceDatabase.SaveAsync(tagSourceInstance.Item2, cancellationToken).ConfigureAwait(false);
                // Add throws on a duplicate key, so two tag source instances with the same source
                // id stop the migration before any tag combination lists are written.
                tagIdMap.Add(sourceTagId, savedDocument.Id);
            }

            var tagCombinationLists = sourceDatabaseReader.ReadTagCombinationLists(tagIdMap, cancellationToken);
            foreach (var tagCombinationList in tagCombinationLists)
                await tagCombinationListDatabase.SaveAsync(tagCombinationList, cancellationToken).ConfigureAwait(false);
        }
    }
}
