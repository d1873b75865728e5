/*
 * Registers the migrate command's startup services in one fixed chain: migration settings first,
 * then storage configuration, database initialization and the migration itself.
 */
using Finkit.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using Shared.Storage;
using Shared.Storage.DatabaseInitialization;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate
{
    public static class MigrateCommandStartupServiceRegistryExtensions
    {
        public static IStartupServiceRegistry AddMigrateCommandStartupServices(
            this IStartupServiceRegistry startupServiceRegistry)
        {
            // Add returns the registry, so the calls chain; the service that writes the storage
            // provider and connection string settings is registered ahead of the storage services.
            return startupServiceRegistry
                .Add<MigrateConfigurationStartupService>()
                .Add<StorageConfigurationService>()
                .Add<DatabaseInitializationService>()
                .Add<MigrationStartupService>();
        }
    }
}
