/*
 * Runs the "migrate" verb: it builds a service locator from the migrator and storage assemblies,
 * writes any options the user gave into the global app settings and saves them, then runs
 * ApplicationController and returns its exit code. The settings are saved before the controller is
 * resolved, so the values are stored before the run starts. Any exception becomes a one-line
 * console error and exit code 1.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CommandLine;
using Finkit.ManicTime.Shared.AppSettings;
using ManicTime.Client.Win.Migrator.CommandLineParsing;
using ManicTime.Client.Win.Migrator.Infrastructure;
using ManicTime.Client.Win.Migrator.Processes;
using Shared.Storage;

namespace ManicTime.Client.Win.Migrator.Commands
{
    [Verb("migrate", HelpText = "Copies the old database into the new storage.")]
    public class MigrateCommand : ICommand
    {
        [Option('s', "source", HelpText = "Source database: a file name in the database folder, or a path (default ManicTime.sdf).")]
        public string SourceDatabase { get; set; }

        [Option('p', "password", HelpText = "Password of the source database.")]
        public string Password { get; set; }

        [Option('d', "database-directory", HelpText = "Folder of the databases (default: the current folder).")]
        public string DatabaseDirectory { get; set; }

        [Option('w', "working-directory", HelpText = "Folder for the copy and the new database while migrating (default: MigrationWork in the current folder).")]
        public string WorkingDirectory { get; set; }

        public async Task<int> RunAsync(CancellationToken cancellationToken)
        {
            try
            {
                // A new locator is built on each call, with a fixed parser result registered as an
                // instance next to the two assemblies.
                var serviceLocator = new ApplicationConfigurator()
                    .WithAssembly(typeof(MigratorModule).Assembly)
                    .WithAssembly(typeof(StorageModule).Assembly)
                    .WithInstance(new CommandLineParserResult { Action = "AddStartupServices" })
                    .Configure();

                // The updater is disposed when the block ends, after SaveAsync. A key whose option
                // was left null keeps its current value.
                using (var settingsUpdater = await serviceLocator.Resolve<GlobalAppSettings>().BeginUpdateAsync(cancellationToken).ConfigureAwait(false))
                {
                    Set(settingsUpdater, ConfigurationKeys.SourceDatabasePath, SourceDatabase);
                    Set(settingsUpdater, ConfigurationKeys.SourceDatabasePassword, Password);
                    Set(settingsUpdater, ConfigurationKeys.DatabaseDirectory, DatabaseDirectory);
                    Set(settingsUpdater, ConfigurationKeys.WorkingDirectory, WorkingDirectory);
                    await settingsUpdater.SaveAsync(cancellationToken).ConfigureAwait(false);
                }

                // The controller's result is passed straight out as this command's result.
                return await serviceLocator.Resolve<ApplicationController>().RunAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Prints the exception that FileLocker.FindImportantException picks from ex, shown
                // as its type name and message rather than a stack trace.
                var important = FileLocker.FindImportantException(ex);
                ConsoleUtils.WriteError($"{important.GetType().Name}: {important.Message}");
                return 1;
            }
        }

        /// <summary>Options not given keep the settings' defaults.</summary>
        private static void Set(GlobalAppSettingsUpdater settingsUpdater, string key, string value)
        {
            // Only null is skipped, so an empty string given on the command line is still written.
            if (value != null)
                settingsUpdater.Set(key, value);
        }
    }
}
