/*
 * Copies data from a source database, opened with a configured path and password, into the target
 * stores and settings during startup. The constructor keeps the injected stores and services,
 * opens the target SQL database and builds one source reader. Both private methods use that
 * reader. Each of them loads one kind of tag data and writes it into a caller-owned
 * DynamicSettings value passed by reference, inside a timed operation scope.
 */
using System;
using System.Linq;
using System.Threading;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DeviceInformation;
using Finkit.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timing;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.PinnedTags;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagShortcuts;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource;
using Shared.Storage.Sqlite;
using Shared.Storage.Timelines;
using Shared.Storage.Databases.Sql;
using Shared.Storage.QuickBooksSettings;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timesheets;

internal partial class MigrationStartupService : IStartupService
{
    /// <summary>
    /// These fields are set once in the constructor. They are readonly, so the same instances serve
    /// every later step.
    /// </summary>
    private readonly TargetCoreDatabase targetCoreDatabase;
    private readonly IDeviceInfoReader deviceInfoReader;
    private readonly ISqlDatabase sqlDatabase;
    private readonly ITimelineService timelineService;
    private readonly IChangeLogEntityKeyIndexDatabase changeLogEntityKeyIndex;
    private readonly GlobalAppSettings globalAppSettings;
    private readonly ProgressReport progressReport;
    private readonly StatisticsDatabase statisticsDatabase;
    private readonly TimesheetDatabase timesheetDatabase;
    private readonly LastActiveTagDatabase lastActiveTagDatabase;
    private readonly RecentSearchesDatabase recentSearchesDatabase;
    private readonly QuickBooksSettingsDatabase quickBooksSettingsDatabase;
    private readonly Shared.Storage.AppSettings.SettingsDatabase settingsDatabase;
    private readonly TagSourceInstanceDatabase tagSourceInstanceDatabase;
    private readonly TagCombinationListDatabase tagCombinationListDatabase;
    private readonly ISettingsTarget settingsTarget;
    private readonly SourceDatabaseReader sourceDatabaseReader;
    private const double MaxProgressPercent = 95d;

    /// <summary>
    /// Fields are assigned first. After that, the target database is opened and the source reader
    /// is built, so construction does all of its I/O setup.
    /// </summary>
    public MigrationStartupService(
        MigrateConfiguration config,
        SqliteDatabaseProvider provider,
        TargetCoreDatabase targetCoreDatabase,
        IDeviceInfoReader deviceInfoReader,
        ITimelineService timelineService,
        IChangeLogEntityKeyIndexDatabase changeLogEntityKeyIndex,
        GlobalAppSettings globalAppSettings,
        ProgressReport progressReport,
        StatisticsDatabase statisticsDatabase,
        TimesheetDatabase timesheetDatabase,
        LastActiveTagDatabase lastActiveTagDatabase,
        RecentSearchesDatabase recentSearchesDatabase,
        QuickBooksSettingsDatabase quickBooksSettingsDatabase,
        Shared.Storage.AppSettings.SettingsDatabase settingsDatabase,
        TagSourceInstanceDatabase tagSourceInstanceDatabase,
        TagCombinationListDatabase tagCombinationListDatabase,
        ISettingsTarget settingsTarget)
    {
        this.targetCoreDatabase = targetCoreDatabase;
        this.deviceInfoReader = deviceInfoReader;
        this.timelineService = timelineService;
        this.changeLogEntityKeyIndex = changeLogEntityKeyIndex;
        this.globalAppSettings = globalAppSettings;
        this.progressReport = progressReport;
        this.statisticsDatabase = statisticsDatabase;
        this.timesheetDatabase = timesheetDatabase;
        this.lastActiveTagDatabase = lastActiveTagDatabase;
        this.recentSearchesDatabase = recentSearchesDatabase;
        this.quickBooksSettingsDatabase = quickBooksSettingsDatabase;
        this.settingsDatabase = settingsDatabase;
        this.tagSourceInstanceDatabase = tagSourceInstanceDatabase;
        this.tagCombinationListDatabase = tagCombinationListDatabase;
        this.settingsTarget = settingsTarget;

        // Opens the target database named by a value in the global settings snapshot. This runs
        // during construction, so a failure here stops the service from being created.
        this.sqlDatabase = provider.Create(
                (string)globalAppSettings.GetSnapshot().GetValue(ResourceStrings.GetString(26963)));
        // A single reader is created here and shared by the tag shortcut and pinned tag loaders,
        // so both read from the same source path and password.
        this.sourceDatabaseReader = new SourceDatabaseReader(
            config.SourceDatabasePath,
            config.DatabasePassword);
    }

    /// <summary>
    /// The caller's settings variable is reassigned with the result of Set. Passing it by reference
    /// lets several Apply steps add entries to one value in turn.
    /// </summary>
    private void ApplyShortcutSettings(ref DynamicSettings settings, CancellationToken cancellationToken)
    {
        // The timing scope wraps only the load and the Set call. The finally block disposes it
        // even when loading throws or the token cancels.
        IDisposable scope = Operation.Time(ResourceStrings.GetString(26921));
        try
        {
            TagShortcut[] tagShortcuts = TagShortcutLoader.Load(this.sourceDatabaseReader, cancellationToken);
            // An empty shortcut array leaves the caller's settings untouched, so any value already
            // stored under that key is kept.
            if (tagShortcuts.Any())
            {
                settings = settings.Set(ResourceStrings.GetString(26936), tagShortcuts);
            }
        }
        finally
        {
            if (scope != null)
            {
                scope.Dispose();
            }
        }
    }

    /// <summary>
    /// Follows the same by-reference pattern and timed scope as ApplyShortcutSettings, but with a
    /// different rule for empty results.
    /// </summary>
    private void ApplyPinnedTagSettings(ref DynamicSettings settings, CancellationToken cancellationToken)
    {
        IDisposable scope = Operation.Time(ResourceStrings.GetString(26899));
        try
        {
            PinnedTag[] pinnedTags = PinnedTagLoader.Load(this.sourceDatabaseReader, cancellationToken);
            // Only null is skipped here. An empty pinned tag array is still written, which
            // replaces any earlier value under that key with an empty list, unlike the shortcut
            // case.
            if (pinnedTags != null)
            {
                settings = settings.Set(ResourceStrings.GetString(26908), pinnedTags);
            }
        }
        finally
        {
            // The scope is disposed in finally, so the timing closes on both normal exit and
            // exceptions from the loader.
            if (scope != null)
            {
                scope.Dispose();
            }
        }
    }
}
