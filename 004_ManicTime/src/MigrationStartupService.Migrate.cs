/*
 * Runs the migration steps of this partial startup service in a fixed order: dynamic settings,
 * tags, QuickBooks settings, statistics groups, active tag state, timesheets, then a cleanup
 * runner. Each import step is timed through Operation.Time, writes an info line to the migrator
 * console, loads data from sourceDatabaseReader and writes it to a target database. The
 * cancellation token is passed to every call.
 */
using Finkit.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timing;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using System.Threading;
using System.Threading.Tasks;

internal partial class MigrationStartupService : IStartupService
{
	/// <summary>
	/// Each step is awaited before the next starts, and nothing catches exceptions here, so a
	/// failing step stops every later step, including cleanup.
	/// </summary>
	private async Task Migrate(MigrationInfo migrationInfo, CancellationToken cancellationToken)
	{
		await MigrateDynamicSettingsAsync(migrationInfo, cancellationToken).ConfigureAwait(false);
		await MigrateTagsAsync(migrationInfo, cancellationToken).ConfigureAwait(false);
		await MigrateQuickBooksSettingsAsync(cancellationToken).ConfigureAwait(false);

		await ImportStatisticsGroups(cancellationToken).ConfigureAwait(false);

		await ImportActiveTag(cancellationToken).ConfigureAwait(false);

		await ImportTimesheets(migrationInfo, cancellationToken).ConfigureAwait(false);

		// Cleanup runs only after all imports have finished and receives this service instance.
		await MigrationCleanupRunner.Run(this, cancellationToken).ConfigureAwait(false);
	}

	private async Task ImportStatisticsGroups(CancellationToken cancellationToken)
	{
		using (Operation.Time(ResourceStrings.GetString(27574)))
		{
			// ResourceStrings.GetString(27527) supplies the log text through a numeric key.
			MigratorConsoleWriter.Write(new ConsoleEntry.Info(ResourceStrings.GetString(27527)));
			var statisticsGroups = StatisticsLoader.Load(sourceDatabaseReader, cancellationToken);
			// Saves are awaited one at a time, so groups are written in the order the loader
			// yields them.
			foreach (var statisticsGroup in statisticsGroups)
			{
				await statisticsDatabase.SaveAsync(statisticsGroup, cancellationToken).ConfigureAwait(false);
			}
		}
	}

	private async Task ImportTimesheets(MigrationInfo migrationInfo, CancellationToken cancellationToken)
	{
		using (Operation.Time(ResourceStrings.GetString(27551)))
		{
			MigratorConsoleWriter.Write(new ConsoleEntry.Info(ResourceStrings.GetString(27241)));
			// This is the only loader in this file that also receives migrationInfo.
			var timesheets = TimesheetLoader.Load(sourceDatabaseReader, migrationInfo, cancellationToken);
			foreach (var timesheet in timesheets)
			{
				await timesheetDatabase.SaveAsync(timesheet, cancellationToken).ConfigureAwait(false);
			}
		}
	}

	private async Task ImportActiveTag(CancellationToken cancellationToken)
	{
		using (Operation.Time(ResourceStrings.GetString(27201)))
		{
			MigratorConsoleWriter.Write(new ConsoleEntry.Info(ResourceStrings.GetString(27218)));

			// Each of the four loaders may return null. A null result skips only its own update,
			// so the other three still run.
			var lastActiveTagController = ActiveTagLoader.Load(sourceDatabaseReader, cancellationToken);
			if (lastActiveTagController != null)
			{
				await lastActiveTagDatabase.UpdateLastActiveTagControllerAsync(lastActiveTagController, cancellationToken).ConfigureAwait(false);
			}

			var lastStopwatchTag = ActiveTagStopwatchLoader.Load(sourceDatabaseReader, cancellationToken);
			if (lastStopwatchTag != null)
			{
				await lastActiveTagDatabase.UpdateLastStopwatchTagAsync(lastStopwatchTag, cancellationToken).ConfigureAwait(false);
			}

			// Timer durations are stored on the same lastActiveTagDatabase as the tags above.
			var lastTimerDurations = ActiveTagTimerLoader.Load(sourceDatabaseReader, cancellationToken);
			if (lastTimerDurations != null)
			{
				await lastActiveTagDatabase.UpdateLastTimerDurationsAsync(lastTimerDurations, cancellationToken).ConfigureAwait(false);
			}

			var lastPomodoroTag = ActiveTagPomodoroLoader.Load(sourceDatabaseReader, cancellationToken);
			if (lastPomodoroTag != null)
			{
				await lastActiveTagDatabase.UpdateLastPomodoroTagAsync(lastPomodoroTag, cancellationToken).ConfigureAwait(false);
			}
		}
	}
}
