/*
 * Prepares a migration run: it resolves source, target and temporary paths from app settings,
 * checks that the source file exists and opens with its password, copies it into the working
 * directory with progress, and points the storage settings at a fresh Sqlite file there. It also
 * adds a MigrateConfiguration to the shared Autofac container for services started later.
 * StopAsync finishes the run: once MigrationResult reports completion it moves the temporary
 * Sqlite file to the target path and deletes the source unless a source path was configured.
 * StopAsync reads fields that StartAsync fills, so StartAsync must run first.
 */
using Autofac;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Infrastructure;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using Shared.Storage;
using Shared.Storage.DatabaseInitialization;
using Shared.Storage.Sqlite;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate
{
    public class MigrateConfigurationStartupService : IStartupService
    {
        /// <summary>
        /// Used as the source file name when no source path setting is present.
        /// </summary>
        private const string SourceSchemaFileName = "ManicTime.sdf";
        private const string TargetSchemaFileName = "ManicTimeCore.db";
        
        private readonly GlobalAppSettings _appSettings;
        private readonly ISqliteConnectionStringFactory _sqliteConnectionStringFactory;
        private readonly IContainer _container;
        private readonly ProgressReport _progressReport;
        private readonly TempFileHandler _tempFileHandler;
        /// <summary>
        /// These paths stay null until StartAsync has run, and StopAsync depends on them.
        /// </summary>
        private string _sourceDatabasePath;
        private string _tempSourceDatabasePath;
        private string _targetDatabasePath;
        private string _sourceDatabasePassword;
        private string _tempTargetDatabasePath;

        public MigrateConfigurationStartupService(
            GlobalAppSettings appSettings,
            ISqliteConnectionStringFactory sqliteConnectionStringFactory,
            IContainer container,
            ProgressReport progressReport,
            TempFileHandler tempFileHandler)
        {
            _appSettings = appSettings;
            _sqliteConnectionStringFactory = sqliteConnectionStringFactory;
            _container = container;
            _progressReport = progressReport;
            _tempFileHandler = tempFileHandler;
        }

        public async Task<StartupServiceStartResult> StartAsync(
            CancellationToken cancellationToken)
        {
            var appSettings = _appSettings.GetSnapshot();
            // Path.Combine drops DatabaseDirectory when the configured value is rooted, so an
            // absolute configured path is used as given.
            var sourceFileName = appSettings.GetValue(ConfigurationKeys.SourceDatabasePath)?.ToString() ?? SourceSchemaFileName;

            _sourceDatabasePath = Path.Combine(appSettings.DatabaseDirectory, sourceFileName);
            _tempSourceDatabasePath = Path.Combine(appSettings.WorkingDirectory, CreateTempFileName(sourceFileName));
            _targetDatabasePath = Path.Combine(appSettings.DatabaseDirectory, TargetSchemaFileName);
            _tempTargetDatabasePath = Path.Combine(appSettings.WorkingDirectory, CreateTempFileName(TargetSchemaFileName));
            _sourceDatabasePassword = appSettings.GetValue(ConfigurationKeys.SourceDatabasePassword)?.ToString();

            if (!File.Exists(_sourceDatabasePath))
            {
                MigratorConsoleWriter.Write(new ConsoleEntry.Error($"Source schema file {_sourceDatabasePath} does not exist"));
                return StartupServiceStartResult.Fail;
            }

            var migrateConfiguration = new MigrateConfiguration(_sourceDatabasePath, _sourceDatabasePassword);

            MigratorConsoleWriter.Write(new ConsoleEntry.Info("Checking source database"));

            var containerBuilder = new ContainerBuilder();
            containerBuilder.RegisterInstance(migrateConfiguration);
            // Update adds the MigrateConfiguration registration to the already built container, so
            // services that start later can resolve it.
            containerBuilder.Update(_container);

            // Runs before the copy, so the source is opened with the given password before any
            // file is written.
            VerifySourceDatabase(migrateConfiguration, cancellationToken);

            using (TimedOperation.Start("Copying source database", null))
            {
                // Progress is measured against the source file's length in bytes.
                Action<long> progress = _progressReport.GetReporter(new FileInfo(_sourceDatabasePath).Length, 0.5);

                if (!Directory.Exists(appSettings.WorkingDirectory))
                {
                    Directory.CreateDirectory(appSettings.WorkingDirectory);
                }

                // Overwrite is true, so a temporary copy already at that path is replaced.
                await FileHelper.CopyAsync(_sourceDatabasePath, _tempSourceDatabasePath, true, progress, cancellationToken).ConfigureAwait(false);
            }

            cancellationToken.ThrowIfCancellationRequested();

            // A leftover temporary target is removed so the Sqlite database starts empty.
            if (File.Exists(_tempTargetDatabasePath))
            {
                File.Delete(_tempTargetDatabasePath);
            }

            var connectionString = _sqliteConnectionStringFactory.Create(_tempTargetDatabasePath, "", true);

            // Beginning the update ignores cancellation, while the save honours the caller's
            // token.
            using (var settingsUpdater = await _appSettings.BeginUpdateAsync(CancellationToken.None).ConfigureAwait(false))
            {
                settingsUpdater.Set(ConfigurationKeys.StorageProvider, "Sqlite");
                settingsUpdater.Set(ConfigurationKeys.StorageConnectionString, connectionString);
                await settingsUpdater.SaveAsync(cancellationToken).ConfigureAwait(false);
            }

            return StartupServiceStartResult.Finished;
        }

        private void VerifySourceDatabase(MigrateConfiguration migrateConfiguration, CancellationToken cancellationToken)
        {
            new SourceDatabaseReader(migrateConfiguration.SourceDatabasePath, migrateConfiguration.DatabasePassword)
                .AssertPassword(cancellationToken);
        }

        public Task StopAsync(
            CancellationToken cancellationToken)
        {
            // Without a completed migration the temporary target stays in the working directory
            // and the real target is not touched.
            if (MigrationResult.Completed)
            {
                var appSettings = _appSettings.GetSnapshot();
                MigratorConsoleWriter.Write(new ConsoleEntry.Info("Moving migrated database into place"));
                // File.Move throws when the destination exists, so an existing target file stops
                // StopAsync before the source is deleted.
                File.Move(_tempTargetDatabasePath, _targetDatabasePath);

                // Only the default source file is deleted; a source given by setting is kept.
                if (string.IsNullOrEmpty((string)appSettings.GetValue(ConfigurationKeys.SourceDatabasePath)))
                {
                    MigratorConsoleWriter.Write(new ConsoleEntry.Info("Deleting source database"));
                    File.Delete(_sourceDatabasePath);
                }

                MigratorConsoleWriter.Write(new ConsoleEntry.Info("Migration finished"));
            }

            // Progress is marked complete whether or not the migration finished.
            _progressReport.ReportCompleted();
            return Task.FromResult(true);
        }

        /// <summary>
        /// Appends .tmp to the handler's name, which keeps temporary files apart from the real
        /// database names.
        /// </summary>
        private string CreateTempFileName(string fileName) =>
            _tempFileHandler.GetTempFileName(fileName) + ".tmp";
    }
}
