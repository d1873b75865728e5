/*
 * Runs the migrator's one supported action: for "AddStartupServices" it registers the migrate
 * command's startup services, starts them through the controller and turns the start result into a
 * process exit code. Any other action is logged and returns 1 before anything is started. Once a
 * start has been attempted, a stop is always attempted afterwards.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Win.Migrator.CommandLineParsing;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Processes;
using ManicTime.Client.Win.Migrator.Utils;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.StartupServices;

namespace ManicTime.Client.Win.Migrator
{
	public class ApplicationController
	{
		private readonly StartupServiceController startupServiceController;
		private readonly CommandLineParserResult commandLineParserResult;
		private readonly IStartupServiceRegistry startupServiceRegistry;


		public ApplicationController(
			StartupServiceController startupServiceController,
			CommandLineParserResult commandLineParserResult,
			IStartupServiceRegistry startupServiceRegistry)
		{
			this.startupServiceController = startupServiceController;
			this.commandLineParserResult = commandLineParserResult;
			this.startupServiceRegistry = startupServiceRegistry;
		}


		public async Task<int> RunAsync(CancellationToken cancellationToken)
		{
			if (commandLineParserResult.Action == "AddStartupServices")
			{
				startupServiceRegistry.AddMigrateCommandStartupServices();
			}
			else
			{
				Log.Error("Unrecognized action: " + commandLineParserResult.Action);
				// Returning here, before the try block, means StopAsync is never called when no
				// services were registered or started.
				return 1;
			}

			try
			{
				// Exit code 0 only when the start result is Success; every other result gives 1.
				return (await startupServiceController.StartAsync(cancellationToken).ConfigureAwait(false)) == StartupServiceStartResult.Success ? 0 : 1;
			}
			finally
			{
				// Stop failures are caught and logged so they cannot replace the exit code or an
				// exception already thrown by StartAsync; the stop timeout in seconds comes from
				// ConstantTable entry 0.
				try
				{
					await startupServiceController.StopAsync(TimeSpan.FromSeconds(ConstantTable.GetDouble(0)), cancellationToken).ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					Log.Error(FileLocker.FindImportantException(ex));
				}
			}
		}
	}
}
