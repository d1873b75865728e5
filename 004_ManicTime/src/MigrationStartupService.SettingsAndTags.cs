/*
 * Copies four groups of data from the source database reader into their destination databases:
 * recent searches, QuickBooks settings, dynamic settings and tags. Each method times itself with a
 * disposable operation, writes an info entry to the console, reads or builds its data, then saves
 * it. Tag migration has a required order: tag source instances are saved first, and the new ids
 * they receive are used when reading the tag combination lists.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timing;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;

internal partial class MigrationStartupService : IStartupService
{
    private async Task MigrateRecentSearchesAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        // Because of the using declaration, the timing covers the whole method, including the
        // early return when nothing is read.
        using var operation = Operation.Time(ResourceStrings.GetString(27177));

        {
            MigratorConsoleWriter.Write(new ConsoleEntry.Info(ResourceStrings.GetString(27198)));
            var recentSearchesDocument = sourceDatabaseReader.ReadRecentSearches(migrationInfo, cancellationToken);
            // A null document means there is nothing to migrate, so no save is made.
            if (recentSearchesDocument == null)
                return;

            await recentSearchesDatabase.SaveAsync(recentSearchesDocument, cancellationToken).ConfigureAwait(false);
        }
    }

    private async Task MigrateQuickBooksSettingsAsync(CancellationToken cancellationToken)
    {
        using var operation = Operation.Time(ResourceStrings.GetString(27161));

        {
            MigratorConsoleWriter.Write(new ConsoleEntry.Info(ResourceStrings.GetString(27378)));
            // The mapper is given the reader itself, not migrationInfo; a null result skips the
            // save.
            var quickBooksSettings = QuickBooksSettingsMapper.MapSettings(sourceDatabaseReader, cancellationToken);
            if (quickBooksSettings == null)
                return;

            await quickBooksSettingsDatabase.SaveAsync(quickBooksSettings, cancellationToken).ConfigureAwait(false);
        }
    }

    private async Task MigrateDynamicSettingsAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        using var operation = Operation.Time(ResourceStrings.GetString(27345));

        {
            MigratorConsoleWriter.Write(new ConsoleEntry.Info(ResourceStrings.GetString(27356)));
            // The settings start empty and are passed by ref through each step in this order, so
            // any step may replace the instance; whatever instance remains after the last step is
            // saved.
            var sourceDynamicSettings = new DynamicSettings();
            MigrateSettings(migrationInfo, ref sourceDynamicSettings, cancellationToken);
            UpdateSettingsVersion(ref sourceDynamicSettings, cancellationToken);
            ApplyShortcutSettings(ref sourceDynamicSettings, cancellationToken);
            ApplyPinnedTagSettings(ref sourceDynamicSettings, cancellationToken);

            await settingsDatabase.SaveAsync(sourceDynamicSettings, cancellationToken).ConfigureAwait(false);
        }
    }

    private async Task MigrateTagsAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        using var operation = Operation.Time(ResourceStrings.GetString(27318));

        {
            MigratorConsoleWriter.Write(new ConsoleEntry.Info(ResourceStrings.GetString(27271)));
            var tagSourceInstances = sourceDatabaseReader.ReadTagSourceInstances(migrationInfo, cancellationToken);
            // Maps each source tag id to the Id of its saved document; for example, a source id of
            // 7 saved as document 12 gives the entry 7→12. Add throws if a source id occurs twice.
            var tagIdMap = new Dictionary<int, int>();
            foreach (var tagSourceInstance in tagSourceInstances)
            {
                var sourceTagId = tagSourceInstance.Item1;
                var savedDocument = await tagSourceInstanceDatabase.SaveAsync(tagSourceInstance.Item2, cancellationToken).ConfigureAwait(false);
                tagIdMap.Add(sourceTagId, savedDocument.Id);
            }

            // The map is complete only after the loop, so the combination lists must be read after
            // all instances are saved.
            var tagCombinationLists = sourceDatabaseReader.ReadTagCombinationLists(tagIdMap, cancellationToken);
            foreach (var tagCombinationList in tagCombinationLists)
                await tagCombinationListDatabase.SaveTagCombinationListAsync(tagCombinationList, cancellationToken).ConfigureAwait(false);
        }
    }
}
