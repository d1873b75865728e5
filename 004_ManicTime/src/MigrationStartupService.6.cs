using Finkit.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using System.Threading;
using System.Threading.Tasks;

internal partial class MigrationStartupService : IStartupService
{
	/// <summary>
	/// Runs the whole upgrade in a fixed order: schema migration steps first, then statistics
	/// groups, active tags and timesheets, and cleanup last. Each step is awaited before the next
	/// begins, so a failure or cancellation stops the steps after it.
	/// </summary>
	private async Task Migrate(MigrationInfo migrationInfo, CancellationToken cancellationToken)
	{
		await MigrationRunner.Run(this, migrationInfo, cancellationToken).ConfigureAwait(false);

		await StatisticsGroupRunner.Run(this, cancellationToken).ConfigureAwait(false);

		await ActiveTagRunner.Run(this, cancellationToken).ConfigureAwait(false);

		await MigrationTimesheetRunner.Run(this, migrationInfo, cancellationToken).ConfigureAwait(false);

		await MigrationCleanupRunner.Run(this, cancellationToken).ConfigureAwait(false);
	}

	/// <summary>
	/// Copies every statistics group from the old database into the statistics database inside one
	/// transaction scope. If no groups are loaded, only the log line is written.
	/// </summary>
	private async Task ImportStatisticsGroups(CancellationToken cancellationToken)
	{
		using (DbTransactions.Begin(ResourceStrings.Get(27574), null))
		{
			// ResourceStrings.Get(27527) supplies the log text through a numeric key.
			Logger.Info(MessageFactory.Create(ResourceStrings.Get(27527)));
			var statisticsGroups = StatisticsLoader.Load(sourceDatabaseReader, cancellationToken);
			foreach (var statisticsGroup in statisticsGroups)
			{
				await StatisticsGroupSaver.Save(statisticsDatabase, statisticsGroup, cancellationToken).ConfigureAwait(false);
			}
		}
	}

	private async Task ImportTimesheets(MigrationInfo migrationInfo, CancellationToken cancellationToken)
	{
		using (DbTransactions.Begin(ResourceStrings.Get(27551), null))
		{
			Logger.Info(MessageFactory.Create(ResourceStrings.Get(27241)));
			var timesheets = TimesheetLoader.Load(sourceDatabaseReader, migrationInfo, cancellationToken);
			foreach (var timesheet in timesheets)
			{
				await TimesheetSaver.Save(timesheetDatabase, timesheet, cancellationToken).ConfigureAwait(false);
			}
		}
	}

	/// <summary>
	/// Copies four kinds of saved tag state into lastActiveTagDatabase under one transaction: the
	/// active tag, stopwatch, timer durations and pomodoro. A null result from a loader means there
	/// is nothing of that kind, and it is skipped.
	/// </summary>
	private async Task ImportActiveTag(CancellationToken cancellationToken)
	{
		using (DbTransactions.Begin(ResourceStrings.Get(27201), null))
		{
			Logger.Info(MessageFactory.Create(ResourceStrings.Get(27218)));

			var lastActiveTagController = ActiveTagLoader.Load(sourceDatabaseReader, cancellationToken);
			if (lastActiveTagController != null)
			{
				await ActiveTagSaver.Save(lastActiveTagDatabase, lastActiveTagController, cancellationToken).ConfigureAwait(false);
			}

			var lastStopwatchTag = ActiveTagLoaderStep.Load(sourceDatabaseReader, cancellationToken);
			if (lastStopwatchTag != null)
			{
				await ActiveTagSaverStep.Save(lastActiveTagDatabase, lastStopwatchTag, cancellationToken).ConfigureAwait(false);
			}

			var lastTimerDurations = ActiveTagTimerLoader.Load(sourceDatabaseReader, cancellationToken);
			if (lastTimerDurations != null)
			{
				await ActiveTagTimerSaver.Save(lastActiveTagDatabase, lastTimerDurations, cancellationToken).ConfigureAwait(false);
			}

			var lastPomodoroTag = ActiveTagPomodoroLoader.Load(sourceDatabaseReader, cancellationToken);
			if (lastPomodoroTag != null)
			{
				await ActiveTagPomodoroSaver.Save(lastActiveTagDatabase, lastPomodoroTag, cancellationToken).ConfigureAwait(false);
			}
		}
	}
}
